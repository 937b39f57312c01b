/*
 * Async contract for help images: a list with skip, take and search arguments that returns item
 * models without raw data, single images with data by id or link, and create, update and delete.
 */
using Attain.Core.Contract;
using Attain.Module.Help.Contract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Module.Help.Core.Services;

public interface IImageService : ICoreService, IServiceWithCache
{
    Task<ICollection<HelpImageItemModel>> GetImagesAsync(int skip, int take, string search);
    Task<HelpImageModel> GetImageAsync(int id);
    Task<HelpImageModel> GetImageAsync(string link);
    Task<HelpImageModel> CreateImageAsync(HelpImageModel model);
    Task<HelpImageModel> UpdateImageAsync(HelpImageModel model);
    Task<bool> DeleteImageAsync(int id);
}
