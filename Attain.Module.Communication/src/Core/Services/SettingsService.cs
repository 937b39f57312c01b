/*
 * Scoped facade over ISettingsUtilityService for communication settings and notification rules.
 * Every method awaits the matching utility method with the same arguments and returns its result.
 * The class itself adds only the service export, the ServiceFilter attribute and one LogBefore
 * message per call. Each message's placeholders refer to the arguments or to fields of the model.
 * The Scope on the model, or the scope argument, selects which setting table the utility service
 * works on.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.Communication.Contract;
using Attain.Module.Communication.Core.Utility;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Communication.Core.Services;

/// <summary>
/// Exported under ISettingsService and ICoreService with DependencyScope.Scoped.
/// </summary>
[ServiceExport(typeof(ISettingsService), typeof(ICoreService), DependencyScope.Scoped)]
[ServiceFilter]
public class SettingsService : CommunicationCoreService, ISettingsService
{
    private readonly ISettingsUtilityService _settingsUtilityService;

    public SettingsService(CommunicationCoreDependencies dependencies, ISettingsUtilityService settingsUtilityService)
        : base(dependencies)
    {
        _settingsUtilityService = settingsUtilityService;
    }

    /// <summary>
    /// Returns a display summary of the saved account setting rather than the setting model itself.
    /// </summary>
    [LogBefore("create or update communication setting #{model.Id}")]
    public async Task<NotificationRuleModel> CreateOrUpdateAsync(CommunicationSettingModel model) =>
        await _settingsUtilityService.CreateOrUpdateAsync(model);

    [LogBefore("create a new communication setting. Scope='{model.Scope}' with Type='{model.Type}', Mute='{model.Mute}', ActionId='{model.ActionId}', Customizable='{model.Customizable}', RuleId='{model.RuleId}'")]
    public async Task<CommunicationSettingModel> CreateAsync(CommunicationSettingModel model) =>
        await _settingsUtilityService.CreateAsync(model);

    [LogBefore("update an communication setting Id='{model.Id}'. Scope='{model.Scope}' with Type='{model.Type}', Mute='{model.Mute}', ActionId='{model.ActionId}', Customizable='{model.Customizable}', RuleId='{model.RuleId}'")]
    public async Task<CommunicationSettingModel> UpdateAsync(CommunicationSettingModel model) =>
        await _settingsUtilityService.UpdateAsync(model);

    /// <summary>
    /// Yields false when no setting with that ID exists in the given scope.
    /// </summary>
    [LogBefore("delete an communication setting Id='{model.Id}' in Scope='{model.Scope}'")]
    public async Task<bool> DeleteAsync(CommunicationSettingModel model) =>
        await _settingsUtilityService.DeleteAsync(model);

    /// <summary>
    /// Passes on null when no setting of that ID exists in the scope.
    /// </summary>
    [LogBefore("get an communication setting Id='{id}' in Scope='{scope}'")]
    public async Task<CommunicationSettingModel> GetAsync(int id, CommunicationSettingScope scope) =>
        await _settingsUtilityService.GetAsync(id, scope);

    [LogBefore("get all communication setting in Scope='{scope}'")]
    public async Task<ICollection<CommunicationSettingModel>> ListAsync(CommunicationSettingScope scope) =>
        await _settingsUtilityService.ListAsync(scope);

    /// <summary>
    /// An accountId of zero or below stands for the current account.
    /// </summary>
    [LogBefore("get all notification rules for account id='{accountId}'")]
    public async Task<ICollection<NotificationRuleModel>> GetNotificationRulesAsync(int accountId) =>
        await _settingsUtilityService.GetNotificationRulesAsync(accountId);

    /// <summary>
    /// id is first matched as an account setting for actionId; when none matches, it is treated as
    /// a system rule ID.
    /// </summary>
    [LogBefore("get rule settings for id='{id}' and actionId='{actionId}'")]
    public async Task<ICollection<AccountDefaultSettingModel>> GetRuleSettingsAsync(int id, int actionId) =>
        await _settingsUtilityService.GetRuleSettingsAsync(id, actionId);
}
