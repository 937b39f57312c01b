/*
 * Declares the settings utility contract, grouped into system settings, peer access, proxy items,
 * account and auth settings, sort options and a sync block. Proxy, account, proxy-list and
 * account-update operations come in blocking and Task-returning pairs. Peer access and sort
 * options are async only, and the system settings group is sync only. Like the other utility
 * contracts, it extends IUtilityService and IServiceWithCache.
 */
using Attain.Contract;
using Attain.Contract.Models;
using System.Linq.Expressions;

namespace Attain.Core.Contract.Utility
{
    public interface ISettingsUtilityService : IUtilityService, IServiceWithCache
    {
        /// <summary>
        /// The label is chosen by an expression over SettingRefs that yields a string, so a renamed
        /// member is caught at compile time rather than through a mistyped literal. The
        /// string-label overloads further down take the label directly.
        /// </summary>
        TType GetSetting<TType>(Expression<Func<SettingRefs, string>> labelExpression);

        // system settings
        SystemSettingModel GetSetting(int id);
        void UpdateSetting(SystemSettingModel setting);
        SystemSettingsModel GetSystemSettings();
        SiteSettingsModel GetSiteSettings(bool coreSettingsOnly = false);
        ICollection<SystemSettingModel> GetSettings(IEnumerable<string> allowList);


        // access
        Task<ICollection<SecPeerAccessItemModel>> GetPeerAccessAsync();
        Task<bool> AddPeerAccessAsync(SecPeerAccessItemModel item);
        Task<bool> RemovePeerAccessAsync(int id);

        // proxy
        Task<ThemeItemModel> GetDefaultThemeWithDataAsync();
        Task<TType> GetSettingAsync<TType>(string label);
        Task<ProxyItemModel> ProxyItemAsync(int id);
        Task<ProxyItemModel> ProxyDefaultAsync();
        Task CreateProxyAsync(ProxyItemModel item);
        Task RemoveProxyAsync(int id);
        Task SetItemTypeSettingAsync(int id, string setting, int value);
        Task UpdateRuleActionsSchedulerAsync();
        Task RecreateEntireProxyAsync();
        Task RemoveAutoProxyAsync();

        // accounts and auth
        Task<ICollection<AccountDefaultSettingModel>> GetAccountSettingsAsync(bool newUI = false);
        Task<ICollection<AccountDefaultSettingModel>> GetAccountSettingDefaultsAsync();
        Task<ICollection<AccountAuthModel>> GetAccountsAuthenticationDataAsync();
        Task UnlockAccountAsync(int id);

        // proxy
        ThemeItemModel GetDefaultThemeWithData();
        TType GetSetting<TType>(string label);
        ProxyItemModel ProxyItem(int id);
        ProxyItemModel ProxyDefault();
        void CreateProxy(ProxyItemModel item);
        void RemoveProxy(int id);
        void SetItemTypeSetting(int id, string setting, int value);
        void UpdateRuleActionsScheduler();
        void RecreateEntireProxy();
        void RemoveAutoProxy();

        // accounts and auth
        ICollection<AccountDefaultSettingModel> GetAccountSettings(bool newUI = false);
        ICollection<AccountDefaultSettingModel> GetAccountSettingDefaults();
        ICollection<AccountAuthModel> GetAccountsAuthenticationData();
        void UnlockAccount(int id);

        // Sort Options
        Task<ICollection<SortOptionItemModel>> GetSortOptionsAsync(bool includeDisabled = false, string types = "ach");
        Task SetSortEnabledAsync(int id, bool enabled);
        Task SetSortDefaultAsync(int id, bool @default);
        Task<bool> SetSortFieldAsync(int id, string field, string value);

        //  SYNC:
        AccountSettingsModel GetAccountSettings();
        ICollection<ProxyItemModel> GetProxyItems();
        Task<ICollection<ProxyItemModel>> GetProxyItemsAsync();
        AccountSettingUpdateModel UpdateAccountSettings(AccountSettingUpdateModel setting);
        Task<AccountSettingUpdateModel> UpdateAccountSettingsAsync(AccountSettingUpdateModel setting);
        AuthSettingsModel GetAuthSettings();
        AccountSettingUpdateModel UpdateDefaultAccountSettings(AccountSettingUpdateModel setting);

        /// <summary>
        /// Unlike the proxy and account operations, this has no async twin.
        /// </summary>
        void SetLinkTypeActive(int id, int itemType, bool active);
    }
}
