/*
 * Utility-level counterpart of the settings service contract. It gives every settings operation in
 * both an asynchronous and a synchronous form with matching parameters, so either calling style
 * reaches the same operations.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Module.Communication.Contract;
using Attain.Storage.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Module.Communication.Core.Utility
{
    public interface ISettingsUtilityService : ICommunicationCoreUtilityService, IServiceWithCache
    {
        /// <summary>
        /// CreateOrUpdate yields a notification rule model, while Create and Update hand back the
        /// setting model itself.
        /// </summary>
        Task<NotificationRuleModel> CreateOrUpdateAsync(CommunicationSettingModel model);
        Task<CommunicationSettingModel> CreateAsync(CommunicationSettingModel model);
        Task<CommunicationSettingModel> UpdateAsync(CommunicationSettingModel model);
        Task<bool> DeleteAsync(CommunicationSettingModel model);
        Task<CommunicationSettingModel> GetAsync(int id, CommunicationSettingScope scope);
        Task<ICollection<CommunicationSettingModel>> ListAsync(CommunicationSettingScope scope);
        Task<ICollection<NotificationRuleModel>> GetNotificationRulesAsync(int accountId);
        Task<ICollection<AccountDefaultSettingModel>> GetRuleSettingsAsync(int id, int actionId);


        /// <summary>
        /// The synchronous block mirrors the task-returning methods above in the same order and
        /// with the same signatures, minus the Task wrapper.
        /// </summary>
        NotificationRuleModel CreateOrUpdate(CommunicationSettingModel model);
        CommunicationSettingModel Create(CommunicationSettingModel model);
        CommunicationSettingModel Update(CommunicationSettingModel model);
        /// <summary>
        /// Delete reports its outcome as a bool, like DeleteAsync.
        /// </summary>
        bool Delete(CommunicationSettingModel model);
        CommunicationSettingModel Get(int id, CommunicationSettingScope scope);
        ICollection<CommunicationSettingModel> List(CommunicationSettingScope scope);
        ICollection<NotificationRuleModel> GetNotificationRules(int accountId);
        ICollection<AccountDefaultSettingModel> GetRuleSettings(int id, int actionId);




    }
}
