using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Storage.Contract.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
    public interface ICoreItemsService : ICoreService, IServiceWithCache
    {
        Task<CoreItemModel> GetCoreItemAsync(int id, string type);
        Task<ICollection<CoreItemHistoryModel>> GetCoreItemHistoryAsync(int id, string type);
        Task<ICollection<TypItemModel>> GetItemTypesAsync(string types = null, bool includeDisabled = false);
        Task<ICollection<StaItemModel>> GetStatusesAsync(string types = null, int? itemTypeId = null, bool includeDisabled = false, int? currentStatusId = null);
    }
}
