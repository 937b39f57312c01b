/*
 * Exposes the help-tag operations as a scoped core service in the same shape as CategoryService.
 * Each method is logged through LogBefore and forwarded to ITagUtilityService, whose result is
 * returned unchanged. Lookups by id and by slug are separate overloads.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.Help.Contract;
using Attain.Module.Help.Core.Utility;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Help.Core.Services;

[ServiceExport(typeof(ITagService), typeof(ICoreService), DependencyScope.Scoped)]
[ServiceFilter]
public class TagService : HelpCoreService, ITagService
{
    private readonly ITagUtilityService _tagUtilityService;

    public TagService(HelpCoreDependencies dependencies, ITagUtilityService tagUtilityService)
        : base(dependencies)
    {
        _tagUtilityService = tagUtilityService;
    }

    /// <summary>
    /// The string is passed on as is, and the utility decides how it is matched.
    /// </summary>
    [LogBefore("check whether the help tag '{tag}' exists")]
    public async Task<bool> CheckIfExistsAsync(string tag) =>
        await _tagUtilityService.CheckIfExistsAsync(tag);

    [LogBefore("get the default help tag")]
    public async Task<HelpTagModel> GetDefaultTagAsync() =>
        await _tagUtilityService.GetDefaultTagAsync();

    [LogBefore("get all help tags")]
    public async Task<ICollection<HelpTagModel>> GetAllTagsAsync() =>
        await _tagUtilityService.GetAllTagsAsync();

    [LogBefore("get the help tag #{id}")]
    public async Task<HelpTagModel> GetTagAsync(int id) =>
        await _tagUtilityService.GetTagAsync(id);

    [LogBefore("get the help tag '{slug}'")]
    public async Task<HelpTagModel> GetTagAsync(string slug) =>
        await _tagUtilityService.GetTagAsync(slug);

    /// <summary>
    /// Creation is logged by tag.slug, while update and delete are logged by id.
    /// </summary>
    [LogBefore("create the help tag '{tag.slug}'")]
    public async Task<HelpTagModel> CreateTagAsync(HelpTagModel tag) =>
        await _tagUtilityService.CreateTagAsync(tag);

    [LogBefore("update the help tag #{model.id}")]
    public async Task<HelpTagModel> UpdateTagAsync(HelpTagModel model) =>
        await _tagUtilityService.UpdateTagAsync(model);

    /// <summary>
    /// Nothing is returned, so success shows only as the task completing without an exception.
    /// </summary>
    [LogBefore("delete the help tag #{id}")]
    public async Task DeleteTagAsync(int id) =>
        await _tagUtilityService.DeleteTagAsync(id);
}
