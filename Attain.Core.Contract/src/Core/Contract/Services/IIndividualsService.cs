/*
 * Declares individual records: lookup, default model, creation, update, account activation,
 * filtered and paged lists, nested views and print data.
 */
using Attain.Contract.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Services
{
    public interface IIndividualsService : ICoreService, IServiceWithCache
    {
        Task<IndModel> GetAsync(int id);

        /// <summary>
        /// manualLockTime defaults to true.
        /// </summary>
        Task<IndModel> GetDefaultAsync(bool manualLockTime = true);

        /// <summary>
        /// The active flag is required, while recalcSecurity defaults to true.
        /// </summary>
        Task<IndItemModel> CreateAsync(IndModel coreItem, bool indActive, bool recalcSecurity = true);
        Task<PageableListModel<IndItemModel>> GetListAsync(FilterModel filter, int skip = 0, int take = int.MaxValue);
        Task<PageableListModel<CacheIndModel>> FetchIndividualsAsync(FilterSyncModel filter, int skip = 0, int take = int.MaxValue);

        Task<NestedModel> GetNestedAsync(FilterModel filter, int parentId, int skip = 0, int take = int.MaxValue, int? level = null);

        /// <summary>
        /// Update returns an UpdateModel wrapping an IndModel rather than the model itself.
        /// </summary>
        Task<UpdateModel<IndModel>> UpdateAsync(IndModel model);

        Task<IndModel> SetAccountActiveAsync(int indId, bool active);

        Task<ICollection<IndWithInfoModel>> GetAllActiveIndividualsAsync();

        /// <summary>
        /// Defaults are skip 0, take 50 and no keyword, while GetAllActiveIndividualsAsync takes no
        /// paging arguments.
        /// </summary>
        Task<ICollection<IndWithInfoModel>> GetActiveIndividualsPagedAsync(int skip = 0, int take = 50, string keyword = null);

        Task<ICollection<IndWithInfoModel>> GetAllActiveAccountsAndIndividualsAsync(int skip = 0, int take = 50, string keyword = null);

        Task<IndPrintModel> GetPrintDataAsync(int indId);

        /// <summary>
        /// GetNestedLayoutModes is the only synchronous member.
        /// </summary>
        ICollection<ModeModel> GetNestedLayoutModes();
    }
}
