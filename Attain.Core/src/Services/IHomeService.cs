using Attain.Contract.Models;
using Attain.Core.Contract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
    public interface IHomeService : ICoreService, IServiceWithCache
    {
        Task<ICollection<HomeSectionModel>> GetSectionsLatestAsync();
        Task<ICollection<HomeSectionModel>> GetSectionsAsync();
    }
}
