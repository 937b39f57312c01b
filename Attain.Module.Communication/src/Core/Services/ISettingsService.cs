/*
 * Task-based contract for managing communication settings. It covers creating, updating and
 * deleting them, reading one by id within a scope, and listing a scope. It also reads an account's
 * notification rules and the default account settings for an id and action id.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Module.Communication.Contract;
using Attain.Storage.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Module.Communication.Core.Services
{
    public interface ISettingsService : ICoreService, IServiceWithCache
    {
        /// <summary>
        /// Unlike Create and Update, this write returns a notification rule model rather than the
        /// setting model.
        /// </summary>
        Task<NotificationRuleModel> CreateOrUpdateAsync(CommunicationSettingModel model);
        Task<CommunicationSettingModel> CreateAsync(CommunicationSettingModel model);
        Task<CommunicationSettingModel> UpdateAsync(CommunicationSettingModel model);
        Task<bool> DeleteAsync(CommunicationSettingModel model);
        Task<CommunicationSettingModel> GetAsync(int id, CommunicationSettingScope scope);
        Task<ICollection<CommunicationSettingModel>> ListAsync(CommunicationSettingScope scope);
        Task<ICollection<NotificationRuleModel>> GetNotificationRulesAsync(int accountId);
        Task<ICollection<AccountDefaultSettingModel>> GetRuleSettingsAsync(int id, int actionId);
    }
}
