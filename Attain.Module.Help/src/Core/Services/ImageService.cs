/*
 * Exposes the help-image operations as a scoped core service. Each call is logged through
 * LogBefore and forwarded unchanged to IImageUtilityService, whose result or exception goes back
 * to the caller.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.Help.Contract;
using Attain.Module.Help.Core.Utility;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Help.Core.Services;

[ServiceExport(typeof(IImageService), typeof(ICoreService), DependencyScope.Scoped)]
[ServiceFilter]
public class ImageService : HelpCoreService, IImageService
{
    private readonly IImageUtilityService _imageUtilityService;

    public ImageService(HelpCoreDependencies dependencies, IImageUtilityService imageUtilityService)
        : base(dependencies)
    {
        _imageUtilityService = imageUtilityService;
    }

    /// <summary>
    /// Skip, take and search are forwarded untouched, so any range handling or empty-search
    /// handling happens in the utility.
    /// </summary>
    [LogBefore("get {take} help images from {skip} for '{search}'")]
    public async Task<ICollection<HelpImageItemModel>> GetImagesAsync(int skip, int take, string search) =>
        await _imageUtilityService.GetImagesAsync(skip, take, search);

    [LogBefore("get the help image #{id}")]
    public async Task<HelpImageModel> GetImageAsync(int id) =>
        await _imageUtilityService.GetImageAsync(id);

    /// <summary>
    /// Images can be fetched by numeric id or by link string, each through its own utility
    /// overload.
    /// </summary>
    [LogBefore("get the help image '{link}'")]
    public async Task<HelpImageModel> GetImageAsync(string link) =>
        await _imageUtilityService.GetImageAsync(link);

    /// <summary>
    /// A new image is logged by model.title, while update and delete are logged by id.
    /// </summary>
    [LogBefore("create the help image '{model.title}'")]
    public async Task<HelpImageModel> CreateImageAsync(HelpImageModel model) =>
        await _imageUtilityService.CreateImageAsync(model);

    [LogBefore("update the help image #{model.id}")]
    public async Task<HelpImageModel> UpdateImageAsync(HelpImageModel model) =>
        await _imageUtilityService.UpdateImageAsync(model);

    [LogBefore("delete the help image #{id}")]
    public async Task<bool> DeleteImageAsync(int id) =>
        await _imageUtilityService.DeleteImageAsync(id);
}
