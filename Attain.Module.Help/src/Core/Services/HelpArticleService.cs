/*
 * Exposes the help-article operations as a scoped core service that logs each call through
 * LogBefore and hands it to IHelpArticleUtilityService. Besides articles, it forwards resource,
 * category, tag, ordering and image-upload requests through that same utility. No method adds
 * checks or converts results, so what each one returns or throws is decided by the utility
 * service.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.Help.Contract;
using Attain.Module.Help.Core.Utility;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Help.Core.Services;

[ServiceExport(typeof(IHelpArticleService), typeof(ICoreService), DependencyScope.Scoped)]
[ServiceFilter]
public class HelpArticleService : HelpCoreService, IHelpArticleService
{
    /// <summary>
    /// This is the only collaborator, and every public method routes through it.
    /// </summary>
    private readonly IHelpArticleUtilityService _helpArticleUtilityService;

    public HelpArticleService(HelpCoreDependencies dependencies, IHelpArticleUtilityService helpArticleUtilityService)
        : base(dependencies)
    {
        _helpArticleUtilityService = helpArticleUtilityService;
    }

    [LogBefore("get the default help article")]
    public async Task<HelpArticleModel> GetDefaultArticleAsync() =>
        await _helpArticleUtilityService.GetDefaultArticleAsync();

    [LogBefore("get the help article #{id}")]
    public async Task<HelpArticleModel> GetArticleAsync(int id) =>
        await _helpArticleUtilityService.GetArticleAsync(id);

    [LogBefore("get the help article '{slug}'")]
    public async Task<HelpArticleModel> GetArticleAsync(string slug) =>
        await _helpArticleUtilityService.GetArticleAsync(slug);

    /// <summary>
    /// Get and Find form separate pairs, each forwarded to the utility method of the same name;
    /// this class does not relate them.
    /// </summary>
    [LogBefore("find the help article #{id}")]
    public async Task<HelpArticleModel> FindArticleAsync(int id) =>
        await _helpArticleUtilityService.FindArticleAsync(id);

    [LogBefore("find the help article '{slug}'")]
    public async Task<HelpArticleModel> FindArticleAsync(string slug) =>
        await _helpArticleUtilityService.FindArticleAsync(slug);

    /// <summary>
    /// Inline and special articles take a string id, unlike the integer id of GetArticleAsync.
    /// </summary>
    [LogBefore("get the inline help article '{id}'")]
    public async Task<HelpArticleModel> GetInlineOrDefaultAsync(string id) =>
        await _helpArticleUtilityService.GetInlineOrDefaultAsync(id);

    [LogBefore("get the special help article '{id}'")]
    public async Task<HelpArticleModel> GetSpecialOrDefaultAsync(string id) =>
        await _helpArticleUtilityService.GetSpecialOrDefaultAsync(id);

    [LogBefore("get all help articles")]
    public async Task<ICollection<HelpArticleItemModel>> GetArticlesAsync() =>
        await _helpArticleUtilityService.GetArticlesAsync();

    /// <summary>
    /// The log template refers to the parameter by its exact name, catergoryId.
    /// </summary>
    [LogBefore("get the help articles of category #{catergoryId}")]
    public async Task<ICollection<HelpArticleItemModel>> GetArticlesByCategoryAsync(int catergoryId) =>
        await _helpArticleUtilityService.GetArticlesByCategoryAsync(catergoryId);

    [LogBefore("get the help articles of category '{slug}'")]
    public async Task<ICollection<HelpArticleItemModel>> GetArticlesByCategoryAsync(string slug) =>
        await _helpArticleUtilityService.GetArticlesByCategoryAsync(slug);

    [LogBefore("get the help articles of tag #{tagId}")]
    public async Task<ICollection<HelpArticleItemModel>> GetArticlesByTagAsync(int tagId) =>
        await _helpArticleUtilityService.GetArticlesByTagAsync(tagId);

    [LogBefore("get the help articles of tag '{slug}'")]
    public async Task<ICollection<HelpArticleItemModel>> GetArticlesByTagAsync(string slug) =>
        await _helpArticleUtilityService.GetArticlesByTagAsync(slug);

    [LogBefore("get the help resource #{id}")]
    public async Task<HelpResourceModel> GetResourceAsync(int id) =>
        await _helpArticleUtilityService.GetResourceAsync(id);

    [LogBefore("get the help resource '{link}'")]
    public async Task<HelpResourceModel> GetResourceAsync(string link) =>
        await _helpArticleUtilityService.GetResourceAsync(link);

    /// <summary>
    /// Categories and tags are also reachable here through the article utility, apart from
    /// CategoryService and TagService.
    /// </summary>
    [LogBefore("get the help categories")]
    public async Task<ICollection<HelpCategoryModel>> GetCategoriesAsync() =>
        await _helpArticleUtilityService.GetCategoriesAsync();

    [LogBefore("get the help tags")]
    public async Task<ICollection<HelpTagModel>> GetTagsAsync() =>
        await _helpArticleUtilityService.GetTagsAsync();

    /// <summary>
    /// The public name and the utility name differ: this method calls
    /// GetsArticleSlugsByCategoryAsync.
    /// </summary>
    [LogBefore("get the slugs of the help articles of category '{categorySlug}'")]
    public async Task<string[]> GetArticleSlugsByCategoryAsync(string categorySlug) =>
        await _helpArticleUtilityService.GetsArticleSlugsByCategoryAsync(categorySlug);

    /// <summary>
    /// Because the parameter is params, it accepts zero, one or many slugs; for example, a call
    /// with "a" and "b" arrives as a two-element array, and that array is passed on as a single
    /// argument.
    /// </summary>
    [LogBefore("get the inline help of the categories {categorySlugs}")]
    public async Task<SlugContentModel[]> GetInlineHelpByCategoryAsync(params string[] categorySlugs) =>
        await _helpArticleUtilityService.GetInlineHelpByCategoryAsync(categorySlugs);

    /// <summary>
    /// Creation is logged by model.slug and update by model.id, and in both cases the whole model
    /// is forwarded.
    /// </summary>
    [LogBefore("create the help article '{model.slug}'")]
    public async Task<HelpArticleModel> CreateArticleAsync(HelpArticleModel model) =>
        await _helpArticleUtilityService.CreateArticleAsync(model);

    [LogBefore("update the help article #{model.id}")]
    public async Task<HelpArticleModel> UpdateArticleAsync(HelpArticleModel model) =>
        await _helpArticleUtilityService.UpdateArticleAsync(model);

    /// <summary>
    /// Deletion is by slug, not id, and the bool from the utility is returned as is.
    /// </summary>
    [LogBefore("delete the help article '{slug}'")]
    public async Task<bool> DeleteArticleAsync(string slug) =>
        await _helpArticleUtilityService.DeleteArticleAsync(slug);

    /// <summary>
    /// The whole reorder request is forwarded, while only parentId appears in the log message.
    /// </summary>
    [LogBefore("reorder the help articles under #{reorder.parentId}")]
    public async Task<bool> UpdateArticlesOrderAsync(HelpArticleReorder reorder) =>
        await _helpArticleUtilityService.UpdateArticlesOrderAsync(reorder);

    /// <summary>
    /// The raw bytes and the MIME type go to the utility untouched, and only the file name is
    /// logged.
    /// </summary>
    [LogBefore("upload the help image '{filename}'")]
    public async Task UploadImageAsync(string filename, string mimeType, byte[] data) =>
        await _helpArticleUtilityService.UploadImageAsync(filename, mimeType, data);
}
