/*
 * Handles administrative configuration under api/v7/settings: system settings, themes, licenses
 * and their features, proxies, account and authentication settings, sort options, support tickets,
 * link types and one background job trigger. Most actions delegate to Core.Settings, Core.Themes,
 * Core.Licenses or Core.Support. They return either the core result or a fixed true once the
 * awaited call finishes. Only UpdateSystemSetting changes its input first, by URL-decoding the
 * value. Only the approve-triggers route uses the injected IJobScheduler instead of Core.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using System.Web;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Core.Contract.Configuration;
using Attain.Core.Jobs;
using Attain.Core;
using Attain.Core.Contract.Aspects;
using Attain.Module.Communication.Contract;
using Attain.Module.Communication.Models;
using Microsoft.Extensions.DependencyInjection;
using StackExchange.Redis;
using Attain.Contract;
using CsvHelper;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Http.HttpResults;

namespace Attain.Api.Controllers
{
    /// <summary>
    /// Shares the base class and versioned route of the other controllers. It also takes an
    /// IJobScheduler, which is kept for the enqueue action at the end.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/v{version:apiVersion}/[controller]")]
    [ApiVersion("7")]
    public class SettingsController(ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies, IJobScheduler jobScheduler) : AttainController(coreServices, coreDependencies)
    {
        private readonly IJobScheduler _jobScheduler = jobScheduler;

        /// <summary>
        /// Gets the system settings
        /// </summary>
        [HttpGet("system")]
        [LogException("get system settings")]
        public async Task<SystemSettingsModel> GetSystemSettings()
        {
            // GetSystemSettings is synchronous. Task.FromResult wraps its value so the action
            // keeps an async signature without doing any asynchronous work.
            return await Task.FromResult(Core.Settings.GetSystemSettings());
        }

        [HttpGet("system/{id}")]
        [LogException("get system setting #'{id}'")]
        public async Task<SystemSettingModel> GetSystemSetting(int id)
        {
            // Uses the same wrapping as above for a single setting looked up by the route id.
            return await Task.FromResult(Core.Settings.GetSetting(id));
        }

        [HttpPost("system")]
        [LogException("update system setting #'{setting.Id}' ('{setting.InternalRef}')")]
        public async Task<bool> UpdateSystemSetting(SystemSettingModel setting)
        {
            // A null or empty value skips decoding and is stored as posted.
            if (!string.IsNullOrEmpty(setting.Value))
            {
                // Decoding turns a URL-encoded value into plain text before storing it. For
                // example, "a%20b%2Bc" becomes "a b+c", and a literal "+" becomes a space.
                setting.Value = HttpUtility.UrlDecode(setting.Value);
            }
            Core.Settings.UpdateSetting(setting);

            // The response is true whenever UpdateSetting returns without throwing, so failures
            // show up as exceptions rather than false.
            return await Task.FromResult(true);
        }

        [Obsolete("Not migrated to V8 front-end")]
        [HttpGet("themes")]
        [LogException("get themes list (includeDisabled='{includeDisabled}')")]
        public async Task<ThemeSettingsModel> GetThemes(bool includeDisabled = false)
        {
            var themes = await Core.Themes.GetThemesAsync(includeDisabled);

            // Takes the theme flagged Default, else the first theme, else null when the list is
            // empty. With [A, B(Default)] the result is B; with [A, B] and neither flagged, it is
            // A.
            var defaultTheme = themes
                .FirstOrDefault(t => t.Default) ?? themes.FirstOrDefault();

            var result = new ThemeSettingsModel()
            {
                DefaultTheme = defaultTheme,
                Themes = themes
            };

            return result;
        }

        [Obsolete("Not migrated to V8 front-end")]
        [HttpGet("themes/default")]
        [LogException("get default theme")]
        public async Task<ThemeItemModel> GetDefaultTheme()
        {

            var result = await Core.Themes.GetDefaultThemeAsync();
            return result;
        }

        [Obsolete("Not migrated to V8 front-end")]
        [HttpGet("themes/{id}/default")]
        [LogException("set default theme (id=#'{id}')")]
        public async Task SetDefaultTheme(int id)
        {
            await Core.Themes.SetDefaultThemeAsync(id);
        }

        [Obsolete("Not migrated to V8 front-end")]
        [HttpGet("themes/default", Order = -1)] // GetDefaultTheme maps the same route; this fuller action answers it
        [LogException("get/set default theme (id=#'{id}')")]
        public async Task<ThemeItemModel> GetOrSetDefaultTheme(int id = 0)
        {
            // With id of 0 or less, including the default 0 when no id is sent, this is a plain
            // read. A positive id is applied first, so the read below happens after the update.
            if (id > 0)
            {
                await Core.Themes.SetDefaultThemeAsync(id);
            }

            var result = await Core.Themes.GetDefaultThemeAsync();

            return result;
        }

        [Obsolete("Not migrated to V8 front-end")]
        [HttpGet("themes/{id}/active/{active}")]
        [LogException("set theme #{id} active={active}")]
        public async Task<bool> SetThemeActive(int id, bool active)
        {
            // Returns true after the awaited call, whether or not the theme's state actually
            // changed.
            await Core.Themes.SetThemeActiveAsync(id, active);
            return true;
        }

        [HttpGet("features/{licenseId}")]
        [LogException("get features for license #{licenseId}")]
        public async Task<LicenseModel> GetFeaturesForLicense(int licenseId, bool includeDisabled = false)
        {
            var result = await Core.Licenses.GetFeaturesForLicenseAsync(licenseId);
            return result;
        }

        [HttpGet("license/{licenseId}/features/{featureId}/active/{active}")]
        [LogException("set feature #{featureId} active={active} for license #{licenseId}")]
        public async Task<bool> SetFeatureActive(int featureId, int licenseId, bool active)
        {
            // featureId and licenseId bind by name from their route segments. Their order in the
            // URL (license first) therefore differs from the argument order passed to
            // SetFeatureActiveAsync.
            await Core.Licenses.SetFeatureActiveAsync(featureId, licenseId, active);
            return true;
        }

        [HttpGet("licenses/{id}/enabled/{enabled}")]
        [LogException("set license #{id} enabled={enabled}")]
        public async Task<bool> SetLicenseEnabled(int id, bool enabled)
        {
            await Core.Licenses.SetLicenseEnabledAsync(id, enabled);
            return true;
        }

        [HttpPost("licenses")]
        [LogException("create license '{license.LicenseName}'")]
        public async Task<LicenseModel> CreateLicense(LicenseModel license)
        {

            // The response is the model returned by CreateLicenseAsync, not the posted one.
            var result = await Core.Licenses.CreateLicenseAsync(license);

            return result;
        }

        [HttpGet("proxies")]
        [LogException("get proxy items list")]
        public async Task<ICollection<ProxyItemModel>?> ProxyList()
        {
            // The collection may be null, and a null is passed to the caller as it is.
            var result = await Core.Settings.GetProxyItemsAsync();
            return result;
        }

        [HttpGet("proxies/default")]
        [LogException("get default proxy item model")]
        public async Task<ProxyItemModel?> ProxyDefault()
        {

            var result = await Core.Settings.ProxyDefaultAsync();

            return result;
        }

        [HttpPost("proxies")]
        [LogException("create proxy")]
        public async Task<bool> CreateProxy(ProxyItemModel item)
        {
            // The item binds from the JSON body. true is returned once the awaited create
            // completes.
            await Core.Settings.CreateProxyAsync(item);
            return true;
        }

        [HttpGet("proxies/{id}/remove")]
        [LogException("remove proxy #{id}")]
        public async Task<bool> RemoveProxy(int id)
        {
            await Core.Settings.RemoveProxyAsync(id);
            return true;
        }

        /// <summary>
        /// proxies/{id} sits beside the literal routes proxies/default and proxies/recreate.
        /// Routing prefers literal segments, so those words never reach this action as an id, and
        /// proxies/auto/remove likewise wins over proxies/{id}/remove.
        /// </summary>
        [HttpGet("proxies/{id}")]
        [LogException("get proxy item #{id}")]
        public async Task<ProxyItemModel> ProxyItem(int id)
        {
            var result = await Core.Settings.ProxyItemAsync(id);
            return result;
        }

        [HttpGet("item-type/{id}/setting/{setting}/{value}")]
        [LogException("set item type #{id} setting '{setting}' to '{value}'")]
        public async Task<bool> SetItemTypeSetting(int id, string setting, int value)
        {
            // value is an int taken from the last path segment. For example,
            // item-type/3/setting/X/1 sets X to 1 on item type 3, and a non-numeric segment fails
            // binding.
            await Core.Settings.SetItemTypeSettingAsync(id, setting, value);
            return true;
        }

        [HttpPost("tickets")]
        [LogException("get support tickets list")]
        public async Task<ICollection<SupportTicketItemModel>?> TicketsList(PageableRequestModel<object> request)
        {
            // Only the Skip and Take of the pageable request are used. For example, Skip 20 with
            // Take 10 asks for the third page of ten.
            var result = await Core.Support.GetTicketListsAsync(request.Skip, request.Take);
            return result;
        }

        [HttpGet("scheduler/rule-actions")]
        [LogException("update rule actions scheduler")]
        public async Task<bool> UpdateRuleActionsScheduler()
        {
            // A GET request triggers the scheduler update, and true is returned once the awaited
            // call completes.
            await Core.Settings.UpdateRuleActionsSchedulerAsync();
            return true;
        }

        [HttpGet("proxies/recreate")]
        [LogException("recreate entire proxy")]
        public async Task<bool> RecreateEntireProxy()
        {
            // Like the other void-style setters here, this returns a fixed true; errors surface
            // only as exceptions.
            await Core.Settings.RecreateEntireProxyAsync();
            return true;
        }

        [HttpGet("proxies/auto/remove")]
        [LogException("remove auto proxy")]
        public async Task<bool> RemoveAutoProxy()
        {
            await Core.Settings.RemoveAutoProxyAsync();
            return true;
        }

        [HttpGet("account")]
        [LogException("get account settings")]
        public async Task<ICollection<AccountDefaultSettingModel>?> GetAccountSettings()
        {
            var result = await Core.Settings.GetAccountSettingsAsync();
            return result;
        }

        [HttpGet("account/defaults")]
        [LogException("get account settings defaults")]
        public async Task<ICollection<AccountDefaultSettingModel>?> GetAccountSettingDefaults()
        {
            var result = await Core.Settings.GetAccountSettingDefaultsAsync();
            return result;
        }

        [HttpPost("account")]
        [LogException("update account settings")]
        public async Task<AccountSettingUpdateModel> UpdateAccountSettings(AccountSettingUpdateModel setting)
        {
            var result = await Core.Settings.UpdateAccountSettingsAsync(setting);
            return result;
        }

        [HttpGet("auth")]
        [LogException("get authentication settings")]
        public async Task<AuthSettingsModel?> GetAuthSettings()
        {
            var result = await Core.Settings.GetAuthSettingsAsync();
            return result;
        }


        [HttpPost("account/defaults")]
        [LogException("update default account settings")]
        public async Task<AccountSettingUpdateModel> UpdateDefaultAccountSettings(AccountSettingUpdateModel setting)
        {
            var result = await Core.Settings.UpdateDefaultAccountSettingsAsync(setting);
            return result;
        }

        [HttpGet("sorts")]
        [LogException("get sort options")]
        public async Task<ICollection<SortOptionItemModel>> Sorts(bool includeDisabled = false, string types = "ach")
        {
            // Both filters come from the query string. When they are omitted, includeDisabled is
            // false and types is "ach".
            var results = await Core.Settings.GetSortOptionsAsync(includeDisabled, types);

            return results;
        }

        [HttpGet("sort/{id}/enabled/{enabled}")]
        [LogException("update sort enabled")]
        public async Task<bool> SetSortEnabled(int id, bool enabled)
        {
            await Core.Settings.SetSortEnabledAsync(id, enabled);
            return true;
        }

        [HttpGet("sort/{id}/default/{default}")]
        [LogException("update sort default")]
        public async Task<bool> SetSortDefault(int id, bool @default)
        {
            // The @ escapes the C# keyword so the {default} route segment can bind to a parameter
            // of that name.
            await Core.Settings.SetSortDefaultAsync(id, @default);
            return true;
        }

        [HttpPost("sort/update")]
        [LogException("update sort #{id} field '{field}'")]
        public async Task<bool> SortUpdate(int id, string field, string value)
        {
            // Unlike the other sort setters, this returns the bool from SetSortFieldAsync as it
            // is. id, field and value are simple types with no route segment, so under
            // ApiController they bind from the query string even on this POST.
            var response = await Core.Settings.SetSortFieldAsync(id, field, value);
            return response;
        }

        [HttpGet("accounts/auth")]
        [LogException("get accounts authentication data")]
        public async Task<ICollection<AccountAuthModel>?> GetAccountsAuthenticationData()
        {
            var model = await Core.Settings.GetAccountsAuthenticationDataAsync();
            return model;
        }

        [HttpGet("accounts/{id}/unlock")]
        [LogException("unlock account #{id}")]
        public async Task<bool> UnlockAccount(int id)
        {
            // Returns true once the awaited unlock finishes.
            await Core.Settings.UnlockAccountAsync(id);
            return true;
        }

        [HttpGet("links/linktypeactive")]
        [LogException("set link type #{id} active={active} for item type #{itemType}")]
        public bool SetLinkTypeActive(int id, int itemType, bool active)
        {
            // This action is synchronous, and all three values come from the query string.
            // Following the log message, id is the link type and itemType the item type it applies
            // to.
            Core.Settings.SetLinkTypeActive(id, itemType, active);
            return true;
        }

        [HttpGet("approve-triggers-processing/enqueue")]
        [LogException("enqueue approve triggers processing job")]
        public string EnqueueApproveTriggersProcessing(string hash, int code)
        {
            // Both checks must pass. hash must match the fixed string exactly, and code must equal
            // the server's local minute when the request is handled. A call at 14:07 needs code=7
            // and fails once the clock reaches 14:08.
            if (hash == "<approve-triggers-secret>" && code == DateTime.Now.Minute)
            {
                // ExecuteAsync is only described by the expression here and is not called by this
                // action. The string returned is whatever EnqueueImportant gives back for the
                // queued ApproveTriggersJob.
                return _jobScheduler.EnqueueImportant<ApproveTriggersJob>(job => job.ExecuteAsync());
            }
            // Any mismatch returns this text with an ordinary success status, not an error code.
            return "No permission to run this method";
        }
    }
}
