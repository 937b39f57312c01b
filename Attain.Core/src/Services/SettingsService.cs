/*
 * Exposes site, system, account, peer-access, proxy, sort-option and link-type settings as a
 * service, and each member forwards its arguments unchanged to a matching call on
 * Utility.Settings. The one exception is the approve-triggers run, which goes to
 * Utility.Achievements. The class keeps no state of its own, and whatever Utility reaches comes
 * through the CoreDependencies handed to the CoreService base. Each member carries a LogBefore
 * template whose braces name a parameter or a member of one, so renaming a parameter means
 * revisiting its template.
 */
using System.Linq.Expressions;
using Attain.Contract;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Attain.Contract.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Services;

/// <summary>
/// ServiceExport lists ISettingsService and ICoreService with DependencyScope.Scoped. A new public
/// member added here must also be declared on ISettingsService before callers holding the interface
/// can reach it.
/// </summary>
[ServiceFilter]
[ServiceExport(typeof(ISettingsService), typeof(ICoreService), DependencyScope.Scoped)]
public class SettingsService : CoreService, ISettingsService
{
	/// <summary>
	/// Nothing is set up here. The Utility member used by every method below is inherited through
	/// CoreService, not declared in this class.
	/// </summary>
	public SettingsService(CoreDependencies coreDependencies) : base(coreDependencies)
	{
	}

	/// <summary>
	/// The label is chosen by an expression over a string member of SettingRefs rather than by a
	/// literal, so a renamed member is caught by the compiler. TType is decided by the caller and
	/// passed through as is.
	/// </summary>
	[LogBefore("get a site setting by label")]
	public TType GetSetting<TType>(Expression<Func<SettingRefs, string>> labelExpression) =>
		Utility.Settings.GetSetting<TType>(labelExpression);

	/// <summary>
	/// This overload looks a setting up by numeric id and returns the whole SystemSettingModel
	/// rather than a converted value.
	/// </summary>
	[LogBefore("get system setting #{id}")]
	public SystemSettingModel GetSetting(int id) => Utility.Settings.GetSetting(id);

	[LogBefore("get site settings, core only: {coreSettingsOnly}")]
	public SiteSettingsModel GetSiteSettings(bool coreSettingsOnly = false) => Utility.Settings.GetSiteSettings(coreSettingsOnly);

	[LogBefore("get system settings")]
	public SystemSettingsModel GetSystemSettings() =>
		Utility.Settings.GetSystemSettings();

	/// <summary>
	/// This member is synchronous, so an exception from the helper reaches the caller directly. In
	/// the async members below, the await places such an exception in the returned task instead.
	/// </summary>
	[LogBefore("update system setting #{setting.Id} '{setting.InternalRef}'")]
	public void UpdateSetting(SystemSettingModel setting) =>
		Utility.Settings.UpdateSetting(setting);

	[LogBefore("get peer access settings")]
	public async Task<ICollection<SecPeerAccessItemModel>> GetPeerAccessAsync() => await Utility.Settings.GetPeerAccessAsync();

	/// <summary>
	/// The template reads Ind1Id and Ind2Id from the item. The bool result is whatever the helper
	/// returns.
	/// </summary>
	[LogBefore("add peer access between individuals #{item.Ind1Id} and #{item.Ind2Id}")]
	public async Task<bool> AddPeerAccessAsync(SecPeerAccessItemModel item) => await Utility.Settings.AddPeerAccessAsync(item);

	[LogBefore("remove peer access #{id}")]
	public async Task<bool> RemovePeerAccessAsync(int id) => await Utility.Settings.RemovePeerAccessAsync(id);

	[LogBefore("get proxy items list asynchronously.")]
	public async Task<ICollection<ProxyItemModel>> GetProxyItemsAsync() => await Utility.Settings.GetProxyItemsAsync();

	[LogBefore("get default proxy item model asynchronously.")]
	public async Task<ProxyItemModel> ProxyDefaultAsync() => await Utility.Settings.ProxyDefaultAsync();

	[LogBefore("create proxy configuration asynchronously.")]
	public async Task CreateProxyAsync(ProxyItemModel item) => await Utility.Settings.CreateProxyAsync(item);

	[LogBefore("remove proxy configuration #'{id}' asynchronously.")]
	public async Task RemoveProxyAsync(int id) => await Utility.Settings.RemoveProxyAsync(id);

	[LogBefore("get proxy item #'{id}' asynchronously.")]
	public async Task<ProxyItemModel> ProxyItemAsync(int id) => await Utility.Settings.ProxyItemAsync(id);

	[LogBefore("set item type #{id} setting '{setting}' to '{value}' asynchronously.")]
	public async Task SetItemTypeSettingAsync(int id, string setting, int value) => await Utility.Settings.SetItemTypeSettingAsync(id, setting, value);

	[LogBefore("update rule actions scheduler asynchronously.")]
	public async Task UpdateRuleActionsSchedulerAsync() => await Utility.Settings.UpdateRuleActionsSchedulerAsync();

	[LogBefore("recreate entire proxy configuration asynchronously.")]
	public async Task RecreateEntireProxyAsync() => await Utility.Settings.RecreateEntireProxyAsync();

	[LogBefore("remove automatic proxy configurations asynchronously.")]
	public async Task RemoveAutoProxyAsync() => await Utility.Settings.RemoveAutoProxyAsync();

	[LogBefore("get account settings (newUI='{newUI}') asynchronously.")]
	public async Task<ICollection<AccountDefaultSettingModel>> GetAccountSettingsAsync(bool newUI = false) => await Utility.Settings.GetAccountSettingsAsync(newUI);

	[LogBefore("get account setting defaults asynchronously.")]
	public async Task<ICollection<AccountDefaultSettingModel>> GetAccountSettingDefaultsAsync() => await Utility.Settings.GetAccountSettingDefaultsAsync();

	[LogBefore("get accounts authentication data asynchronously.")]
	public async Task<ICollection<AccountAuthModel>> GetAccountsAuthenticationDataAsync() => await Utility.Settings.GetAccountsAuthenticationDataAsync();

	[LogBefore("unlock account #'{id}' asynchronously.")]
	public async Task UnlockAccountAsync(int id) => await Utility.Settings.UnlockAccountAsync(id);

	/// <summary>
	/// The defaults of false and "ach" take effect only when callers omit the arguments. The types
	/// string is forwarded without any check here.
	/// </summary>
	[LogBefore("get sort options of type '{types}', including disabled: {includeDisabled}")]
	public async Task<ICollection<SortOptionItemModel>> GetSortOptionsAsync(bool includeDisabled = false, string types = "ach") => await Utility.Settings.GetSortOptionsAsync(includeDisabled, types);

	[LogBefore("set sort option #{id} to enabled '{enabled}'")]
	public async Task SetSortEnabledAsync(int id, bool enabled) => await Utility.Settings.SetSortEnabledAsync(id, enabled);

	[LogBefore("set sort option #{id} to default '{default}'")]
	public async Task SetSortDefaultAsync(int id, bool @default) => await Utility.Settings.SetSortDefaultAsync(id, @default);

	[LogBefore("set field '{field}' of sort option #{id} to '{value}'")]
	public async Task<bool> SetSortFieldAsync(int id, string field, string value) => await Utility.Settings.SetSortFieldAsync(id, field, value);

	[LogBefore("update account settings asynchronously.")]
	public async Task<AccountSettingUpdateModel> UpdateAccountSettingsAsync(AccountSettingUpdateModel setting) => await Utility.Settings.UpdateAccountSettingsAsync(setting);

	/// <summary>
	/// Task.FromResult wraps a synchronous call, so the settings are read on the caller's thread
	/// before the task exists. The method is asynchronous in signature only.
	/// </summary>
	[LogBefore("get authentication settings asynchronously.")]
	public async Task<AuthSettingsModel> GetAuthSettingsAsync() => await Task.FromResult(Utility.Settings.GetAuthSettings());

	/// <summary>
	/// As with the auth settings read, the update finishes synchronously inside Task.FromResult. It
	/// has already completed by the time the returned task is awaited.
	/// </summary>
	[LogBefore("update default account settings asynchronously.")]
	public async Task<AccountSettingUpdateModel> UpdateDefaultAccountSettingsAsync(AccountSettingUpdateModel setting) => await Task.FromResult(Utility.Settings.UpdateDefaultAccountSettings(setting));

	/// <summary>
	/// This member is synchronous with no result, so a failure can only show as an exception thrown
	/// straight to the caller.
	/// </summary>
	[LogBefore("set link type #{id} active={active} for item type #{itemType}.")]
	public void SetLinkTypeActive(int id, int itemType, bool active) => Utility.Settings.SetLinkTypeActive(id, itemType, active);

	/// <summary>
	/// This call is routed to Utility.Achievements rather than Utility.Settings, so its behaviour
	/// belongs to the achievements helper even though it is exposed on the settings service.
	/// </summary>
	[LogBefore("run approve triggers processing")]
	public async Task ApproveTriggersProcessingAsync() => await Utility.Achievements.ApproveTriggersProcessingAsync();

}
