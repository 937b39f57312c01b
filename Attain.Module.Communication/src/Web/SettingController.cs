/*
 * Exposes version 7 HTTP endpoints for authorized callers to create, update, delete, read and list
 * communication settings and to read notification rules. The same actions are reachable under both
 * the "setting" and "communication" route prefixes. Each action delegates directly to the settings
 * service, and the LogException attribute supplies a description for each.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Module.Communication.Contract;
using Attain.Module.Communication.Core.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Module.Communication.Web
{
    [Authorize]
    [ApiController]
    [Route("api/communication/v{version:apiVersion}/[controller]")]
    [Route("api/communication/v{version:apiVersion}/communication")]
    [ApiVersion("7")]
    public class SettingController : AttainModuleController
    {
        private readonly ISettingsService _settingsService;
        public SettingController(
            ISettingsService settingsService,
            CoreModuleDependencies coreDependencies) : base(coreDependencies)
        {
            _settingsService = settingsService;
        }

        /// <summary>
        /// Both routes reach the same action, and the id segment is not bound to any parameter. The
        /// action takes a setting model but returns a notification rule model, as the service does.
        /// </summary>
        [HttpPost("save")]
        [HttpPost("save/{id?}")]
        [LogException("create or update communication setting #{model.Id}")]
        public async Task<NotificationRuleModel> Save(CommunicationSettingModel model)
        {
            return await _settingsService.CreateOrUpdateAsync(model);
        }

        [HttpPost("create")]
        [LogException("create a new communication setting. Scope='{model.Scope}' with Type='{model.Type}', Mute='{model.Mute}', ActionId='{model.ActionId}', Customizable='{model.Customizable}', RuleId='{model.RuleId}'")]
        public async Task<CommunicationSettingModel> Create(CommunicationSettingModel model)
        {
            // Create and Update call separate service methods, while Save leaves the choice
            // between them to CreateOrUpdateAsync.
            return await _settingsService.CreateAsync(model);
        }

        [HttpPost("update")]
        [LogException("update an communication setting Id='{model.Id}'. Scope='{model.Scope}' with Type='{model.Type}', Mute='{model.Mute}', ActionId='{model.ActionId}', Customizable='{model.Customizable}', RuleId='{model.RuleId}'")]
        public async Task<CommunicationSettingModel> Update(CommunicationSettingModel model)
        {
            return await _settingsService.UpdateAsync(model);
        }

        /// <summary>
        /// Over GET, the model can only be bound from the query string, since a GET carries no
        /// body. The POST route also accepts an id segment that no parameter takes.
        /// </summary>
        [HttpGet("delete")]
        [HttpPost("delete/{id?}")]
        [LogException("delete an communication setting Id='{model.Id}' in Scope='{model.Scope}'")]
        public async Task<bool> Delete(CommunicationSettingModel model)
        {
            return await _settingsService.DeleteAsync(model);
        }

        [HttpGet("get")]
        [LogException("get an communication setting Id='{id}' in Scope='{scope}'")]
        public async Task<CommunicationSettingModel> Get(int id)
        {
            // The scope is always Account; callers cannot choose another.
            return await _settingsService.GetAsync(id, CommunicationSettingScope.Account);
        }

        [HttpGet("list")]
        [LogException("get all communication setting in Scope='{scope}'")]
        public async Task<ICollection<CommunicationSettingModel>> List()
        {
            // Like Get, this lists only settings in the Account scope.
            return await _settingsService.ListAsync(CommunicationSettingScope.Account);
        }

        [HttpGet("rules")]
        [HttpGet("rules/{id?}")]
        [LogException("get all notification rules for account id='{accountId}'")]
        public async Task<ICollection<NotificationRuleModel>> Rules(int id)
        {
            return await _settingsService.GetNotificationRulesAsync(id);
        }

        [HttpGet("rule")]
        [HttpGet("rule/{id?}")]
        [LogException("get rule settings for id='{id}' and actionId='{actionId}'")]
        public async Task<ICollection<Attain.Contract.Models.AccountDefaultSettingModel>> Rule(int id, int actionId)
        {
            return await _settingsService.GetRuleSettingsAsync(id, actionId);
        }

    }
}
