namespace Attain.Core.Contract.Utility;

using Attain.Contract.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

public interface IHomeUtilityService : IUtilityService, IServiceWithCache
{
    /// <summary>
    /// Returns the latest edited objects (Indicators, Notes, or Achievements) for current user
    /// </summary>
    Task<ICollection<HomeSectionModel>> GetSectionsLatestAsync();

    /// <summary>
    /// Returns the model sections for the main Home view
    /// </summary>
    Task<ICollection<HomeSectionModel>> GetSectionsAsync();
}
