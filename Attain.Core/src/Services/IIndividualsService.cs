using Attain.Contract.Models;
using Attain.Core.Contract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
    public interface IIndividualsService: ICoreService, IServiceWithCache
    {
        Task<IndModel> GetAsync(int id);
        Task<IndItemModel> CreateAsync(IndModel coreItem, bool indActive, bool recalcSecurity = true);
        /// <summary>
        /// Returns an instance of PageableListModel that will display a list of Individuals as a list
        /// </summary>
        /// <param name="filter">core-app filter to apply</param>
        /// <returns>model class that list can use to display the rows</returns>
        Task<PageableListModel<IndItemModel>> GetListAsync(FilterModel filter, int skip=0, int take = int.MaxValue);
        /// <summary>
        /// Returns an instance of NestedModel that will display a nested structure
        /// </summary>
        /// <param name="filter">core-app filter to apply</param>
        /// <returns>model class that grid can use to display the nested results</returns>
        Task<NestedModel> GetNestedAsync(FilterModel filter, int parentId, int skip = 0, int take = int.MaxValue, int? level = null);
        Task<UpdateModel<IndModel>> UpdateAsync(IndModel model);
        Task<IndModel> SetAccountActiveAsync(int indId, bool active);
        Task<ICollection<IndWithInfoModel>> GetAllActiveIndividualsAsync();
        Task<ICollection<IndWithInfoModel>> GetAllActiveAccountsAndIndividualsAsync();

        Task<IndPrintModel> GetPrintDataAsync(int indId);
    }
}
