/*
 * Image operations in async and sync pairs, six of each with matching names. List calls take skip,
 * take and a search string and return item models without raw data, while single-image calls and
 * create and update work with the full model that carries the data.
 */
using Attain.Core.Contract;
using Attain.Module.Help.Contract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Module.Help.Core.Utility;

public interface IImageUtilityService : IHelpCoreUtilityService, IServiceWithCache
{
    #region Async

    Task<ICollection<HelpImageItemModel>> GetImagesAsync(int skip, int take, string search);
    Task<HelpImageModel> GetImageAsync(int id);
    Task<HelpImageModel> GetImageAsync(string link);
    Task<HelpImageModel> CreateImageAsync(HelpImageModel model);
    Task<HelpImageModel> UpdateImageAsync(HelpImageModel model);
    Task<bool> DeleteImageAsync(int id);

    #endregion

    #region sync

    ICollection<HelpImageItemModel> GetImages(int skip, int take, string search);
    HelpImageModel GetImage(int id);
    HelpImageModel GetImage(string link);
    HelpImageModel CreateImage(HelpImageModel model);
    HelpImageModel UpdateImage(HelpImageModel model);
    bool DeleteImage(int id);

    #endregion
}
