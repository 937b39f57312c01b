/*
 * Declares operations on individuals: single and paged reads, history, create and update, account
 * activation, proxy rebuilding, reporting-line and batch link lookups, and validation of
 * per-account settings. Most members return Tasks, and some also have a blocking twin.
 */
namespace Attain.Core.Contract.Utility;

using Attain.Contract.Dtos;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Storage.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public interface IIndividualsUtilityService : IUtilityService, IServiceWithCache
{
    Task<IndModel> GetAsync(int id);
    IndModel GetInd(int id);
    /// <summary>
    /// Both filters are optional; a caller that omits them passes showHidden as false and fields as
    /// null.
    /// </summary>
    Task<ICollection<CoreItemHistoryModel>> GetIndHistoryAsync(int indId, bool showHidden = false, ICollection<string> fields = null);

    Task<IndItemModel> CreateAsync(IndModel ind, bool indActive, bool recalcSecurity = true);
    Task<UpdateModel<IndModel>> UpdateAsync(IndModel ind);
    Task<IndModel> SetAccountActiveAsync(int indId, bool active);

    Task<ICollection<IndWithInfoModel>> GetAllActiveIndividualsAsync();
    /// <summary>
    /// Paging is by offset: skip 100 with take 50 asks for items 101 to 150, and the defaults ask
    /// for an offset of 0 and a size of 50.
    /// </summary>
    Task<ICollection<IndWithInfoModel>> GetActiveIndividualsPagedAsync(int skip = 0, int take = 50, string keyword = null);
    Task<ICollection<IndWithInfoModel>> GetAllActiveAccountsAndIndividualsAsync(int skip = 0, int take = 50, string keyword = null);

    Task<IndPrintModel> GetPrintDataAsync(int indId);

    string GetIndTitleByAccId(int? accountId);
    string GetIndTitleByIndId(int indId);

    Task CreateAutoProxiesAsync(int indId, int proxyIndId);
    Task RecreateEntireProxyAsync(DateTime checkPoint);
    void CreateAutoProxies(int indId, int proxyIndId);
    void RecreateEntireProxy(DateTime checkPoint);

    Task<ICollection<int>> GetAllReportsIdsAsync(int indId);
    ICollection<int> GetAllReportsIds(int indId);

    Task<ICollection<int>> GetDirectReportIdsAsync(int managerId);
    /// <summary>
    /// The batch lookups take an int array of individual ids and return read-only dictionaries
    /// keyed by int, so a caller can resolve many individuals in one call instead of one call per
    /// id.
    /// </summary>
    Task<IReadOnlyDictionary<int, IReadOnlyList<int>>> GetManagerIdsBatchAsync(int[] indIds);
    Task<IReadOnlyDictionary<int, Attain.Contract.Models.Ai.IndLinksResultModel>> GetIndividualLinksBatchAsync(int[] indIds);
    Task<IReadOnlyDictionary<int, IReadOnlyList<Attain.Contract.Models.Ai.IndDepartmentItemModel>>> GetIndividualDepartmentsBatchAsync(int[] indIds);

    ICollection<AccountDefaultSettingModel> ProcessSettings(ICollection<AccountDefaultSettingModel> settings);
    void ProcessSetting(AccountDefaultSettingModel def, List<LayoutItemModel> layouts, ICollection<TemplateModel> weeklyEmailTemplates, ICollection<ModeModel> nestedModes, List<REFFavorite> corFavs);

    ICollection<ModeModel> GetRgraphLayoutModes();

    /// <summary>
    /// The caller chooses the result type through TType; expAccId defaults to null.
    /// </summary>
    TType GetSetting<TType>(string internalRef, int? expAccId = null);
    /// <summary>
    /// defaultValue is passed by ref, so the implementation can overwrite the caller's string in
    /// place instead of returning a value.
    /// </summary>
    void ValidateDefaultAccountSetting(string internalRef, ref string defaultValue, int? expAccId = null);
    /// <summary>
    /// Here only setting is passed by ref, while defaultValue is passed by value, so only setting
    /// can be replaced in the caller's variable.
    /// </summary>
    void ValidateAccountSetting(string internalRef, ref string setting, string defaultValue, int? expAccId = null);

    Task<IndModel> GetDefaultAsync(bool manualLockTime = true);

    ICollection<ModeModel> GetNestedLayoutModes();
    ModeModel GetNestedLayoutMode(int accountId);
}
