/*
 * Returns collections of home sections through two parameterless reads, one named for the latest
 * sections.
 */
using Attain.Contract.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Services
{
    public interface IHomeService : ICoreService, IServiceWithCache
    {
        Task<ICollection<HomeSectionModel>> GetSectionsLatestAsync();
        Task<ICollection<HomeSectionModel>> GetSectionsAsync();
    }
}
