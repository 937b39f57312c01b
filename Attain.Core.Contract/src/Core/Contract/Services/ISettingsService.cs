/*
 * Declares settings operations: typed setting reads, system, site and account settings, peer
 * access, proxies, sort options, item type and link type settings, account unlocks and scheduler
 * updates. Synchronous and async members are mixed, so each return type shows whether a call must
 * be awaited.
 */
using Attain.Contract;
using Attain.Contract.Models;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System;

namespace Attain.Core.Contract.Services
{
    public interface ISettingsService : ICoreService, IServiceWithCache
    {
        /// <summary>
        /// The setting is chosen by an expression that maps SettingRefs to a string, and the value
        /// comes back as TType.
        /// </summary>
        TType GetSetting<TType>(Expression<Func<SettingRefs, string>> labelExpression);

        SystemSettingModel GetSetting(int id);

        void UpdateSetting(SystemSettingModel setting);

        SystemSettingsModel GetSystemSettings();

        /// <summary>
        /// coreSettingsOnly defaults to false.
        /// </summary>
        SiteSettingsModel GetSiteSettings(bool coreSettingsOnly = false);

        Task<ICollection<SecPeerAccessItemModel>> GetPeerAccessAsync();

        Task<bool> AddPeerAccessAsync(SecPeerAccessItemModel item);

        Task<bool> RemovePeerAccessAsync(int id);

        Task<ProxyItemModel> ProxyDefaultAsync();

        Task CreateProxyAsync(ProxyItemModel item);

        Task RemoveProxyAsync(int id);

        Task<ProxyItemModel> ProxyItemAsync(int id);

        Task<ICollection<ProxyItemModel>> GetProxyItemsAsync();

        Task SetItemTypeSettingAsync(int id, string setting, int value);

        Task UpdateRuleActionsSchedulerAsync();

        Task RecreateEntireProxyAsync();

        Task RemoveAutoProxyAsync();

        /// <summary>
        /// newUI defaults to false.
        /// </summary>
        Task<ICollection<AccountDefaultSettingModel>> GetAccountSettingsAsync(bool newUI = false);

        Task<ICollection<AccountDefaultSettingModel>> GetAccountSettingDefaultsAsync();

        Task<ICollection<AccountAuthModel>> GetAccountsAuthenticationDataAsync();

        Task UnlockAccountAsync(int id);

        /// <summary>
        /// types defaults to the string "ach" and includeDisabled to false.
        /// </summary>
        Task<ICollection<SortOptionItemModel>> GetSortOptionsAsync(bool includeDisabled = false, string types = "ach");

        Task SetSortEnabledAsync(int id, bool enabled);

        Task SetSortDefaultAsync(int id, bool @default);

        /// <summary>
        /// Takes the field name and value as strings and returns a bool.
        /// </summary>
        Task<bool> SetSortFieldAsync(int id, string field, string value);

        /// <summary>
        /// Both account setting updates take and return an AccountSettingUpdateModel.
        /// </summary>
        Task<AccountSettingUpdateModel> UpdateAccountSettingsAsync(AccountSettingUpdateModel setting);

        Task<AuthSettingsModel> GetAuthSettingsAsync();

        Task<AccountSettingUpdateModel> UpdateDefaultAccountSettingsAsync(AccountSettingUpdateModel setting);

        /// <summary>
        /// Synchronous, taking an id, an item type int and an active flag.
        /// </summary>
        void SetLinkTypeActive(int id, int itemType, bool active);

        Task ApproveTriggersProcessingAsync();
    }
}
