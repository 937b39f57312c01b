/*
 * Article, resource, category and tag operations in both async and sync form on top of the help
 * utility base interface. The sync region mirrors the async one member for member, twenty-three
 * each, from single-article lookups through lists, resources, slugs and inline content to create,
 * update, delete, reorder and image upload. The slug list member here is named
 * GetsArticleSlugsByCategory in both forms, unlike GetArticleSlugsByCategoryAsync on the article
 * service.
 */
using Attain.Core.Contract;
using Attain.Module.Help.Contract;
using Attain.Storage.Contract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Module.Help.Core.Utility;

public interface IHelpArticleUtilityService : IHelpCoreUtilityService, IServiceWithCache
{
    #region Async

    Task<HelpArticleModel> GetDefaultArticleAsync();
    Task<HelpArticleModel> GetArticleAsync(int id);
    Task<HelpArticleModel> GetArticleAsync(string slug);
    Task<HelpArticleModel> FindArticleAsync(int id);
    Task<HelpArticleModel> FindArticleAsync(string slug);
    /// <summary>
    /// Inline and special lookups take their id as a string, not an int.
    /// </summary>
    Task<HelpArticleModel> GetInlineOrDefaultAsync(string id);
    Task<HelpArticleModel> GetSpecialOrDefaultAsync(string id);
    /// <summary>
    /// List members return HelpArticleItemModel, which holds only id, title, slug, order, parent,
    /// category and tags, with no content or audit fields.
    /// </summary>
    Task<ICollection<HelpArticleItemModel>> GetArticlesAsync();
    Task<ICollection<HelpArticleItemModel>> GetArticlesByCategoryAsync(int catergoryId);
    Task<ICollection<HelpArticleItemModel>> GetArticlesByCategoryAsync(string slug);
    Task<ICollection<HelpArticleItemModel>> GetArticlesByTagAsync(int tagId);
    Task<ICollection<HelpArticleItemModel>> GetArticlesByTagAsync(string slug);
    Task<HelpResourceModel> GetResourceAsync(int id);
    Task<HelpResourceModel> GetResourceAsync(string link);
    Task<ICollection<HelpCategoryModel>> GetCategoriesAsync();
    Task<ICollection<HelpTagModel>> GetTagsAsync();
    Task<string[]> GetsArticleSlugsByCategoryAsync(string categorySlug);
    /// <summary>
    /// params lets callers pass any number of category slugs as separate arguments, or none at all.
    /// </summary>
    Task<SlugContentModel[]> GetInlineHelpByCategoryAsync(params string[] categorySlugs);

    Task<HelpArticleModel> CreateArticleAsync(HelpArticleModel model);
    Task<HelpArticleModel> UpdateArticleAsync(HelpArticleModel model);
    /// <summary>
    /// Articles are deleted by slug, while images are deleted by numeric id.
    /// </summary>
    Task<bool> DeleteArticleAsync(string slug);
    Task<bool> UpdateArticlesOrderAsync(HelpArticleReorder reorder);

    /// <summary>
    /// Upload takes raw bytes with a filename and mime type rather than a model, and returns no
    /// result.
    /// </summary>
    Task UploadImageAsync(string filename, string mimeType, byte[] data);

    #endregion

    #region sync

    HelpArticleModel GetDefaultArticle();
    HelpArticleModel GetArticle(int id);
    HelpArticleModel GetArticle(string slug);
    HelpArticleModel FindArticle(int id);
    HelpArticleModel FindArticle(string slug);
    HelpArticleModel GetInlineOrDefault(string id);
    HelpArticleModel GetSpecialOrDefault(string id);
    ICollection<HelpArticleItemModel> GetArticles();
    ICollection<HelpArticleItemModel> GetArticlesByCategory(int catergoryId);
    ICollection<HelpArticleItemModel> GetArticlesByCategory(string slug);
    ICollection<HelpArticleItemModel> GetArticlesByTag(int tagId);
    ICollection<HelpArticleItemModel> GetArticlesByTag(string slug);
    HelpResourceModel GetResource(int id);
    HelpResourceModel GetResource(string link);
    ICollection<HelpCategoryModel> GetCategories();
    ICollection<HelpTagModel> GetTags();
    string[] GetsArticleSlugsByCategory(string categorySlug);
    SlugContentModel[] GetInlineHelpByCategory(params string[] categorySlugs);

    HelpArticleModel CreateArticle(HelpArticleModel model);
    HelpArticleModel UpdateArticle(HelpArticleModel model);
    /// <summary>
    /// Sync delete and reorder report their outcome as a plain bool.
    /// </summary>
    bool DeleteArticle(string slug);
    bool UpdateArticlesOrder(HelpArticleReorder reorder);

    void UploadImage(string filename, string mimeType, byte[] data);

    #endregion
}
