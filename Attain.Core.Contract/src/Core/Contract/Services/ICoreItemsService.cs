using Attain.Contract.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Services
{
    public interface ICoreItemsService : ICoreService, IServiceWithCache
    {
        Task<CoreItemModel> GetCoreItemAsync(int id, string type);

        Task<ICollection<CoreItemHistoryModel>> GetCoreItemHistoryAsync(int id, string type);

        /// <summary>
        /// Provides a list of item types.
        /// </summary>
        /// <param name="types">Filters to a specific type</param>
        Task<ICollection<TypItemModel>> GetItemTypesAsync(string types = null, bool includeDisabled = false);
        /// <summary>
        /// Provides a list of statuses
        /// </summary>
        /// <param name="types">Filters to a specific type</param>
        Task<ICollection<StaItemModel>> GetStatusesAsync(string types = null, int? itemTypeId = null, bool includeDisabled = false, int? currentStatusId = null);
    }
}
