/*
 * Async contract for the help article area: single articles by id or slug through Get and Find
 * pairs, and inline and special lookups by a string id with a default fallback. It also covers
 * article lists filtered by category or tag, resources by id or link, the category and tag lists,
 * and slugs and inline content per category. Writes create, update, delete and reorder articles
 * and upload images.
 */
using Attain.Core.Contract;
using Attain.Module.Help.Contract;
using Attain.Storage.Contract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Module.Help.Core.Services;

public interface IHelpArticleService : ICoreService, IServiceWithCache
{
    Task<HelpArticleModel> GetDefaultArticleAsync();
    Task<HelpArticleModel> GetArticleAsync(int id);
    Task<HelpArticleModel> GetArticleAsync(string slug);
    Task<HelpArticleModel> FindArticleAsync(int id);
    Task<HelpArticleModel> FindArticleAsync(string slug);
    Task<HelpArticleModel> GetInlineOrDefaultAsync(string id);
    Task<HelpArticleModel> GetSpecialOrDefaultAsync(string id);
    Task<ICollection<HelpArticleItemModel>> GetArticlesAsync();
    Task<ICollection<HelpArticleItemModel>> GetArticlesByCategoryAsync(int catergoryId);
    Task<ICollection<HelpArticleItemModel>> GetArticlesByCategoryAsync(string slug);
    Task<ICollection<HelpArticleItemModel>> GetArticlesByTagAsync(int tagId);
    Task<ICollection<HelpArticleItemModel>> GetArticlesByTagAsync(string slug);
    Task<HelpResourceModel> GetResourceAsync(int id);
    Task<HelpResourceModel> GetResourceAsync(string link);
    Task<ICollection<HelpCategoryModel>> GetCategoriesAsync();
    Task<ICollection<HelpTagModel>> GetTagsAsync();
    Task<string[]> GetArticleSlugsByCategoryAsync(string categorySlug);
    /// <summary>
    /// params lets callers pass any number of category slugs as separate arguments, or none at all.
    /// </summary>
    Task<SlugContentModel[]> GetInlineHelpByCategoryAsync(params string[] categorySlugs);
    
    Task<HelpArticleModel> CreateArticleAsync(HelpArticleModel model);
    Task<HelpArticleModel> UpdateArticleAsync(HelpArticleModel model);
    Task<bool> DeleteArticleAsync(string slug);
    /// <summary>
    /// Takes the reorder request, an id array plus an optional parent id, and reports success as a
    /// bool.
    /// </summary>
    Task<bool> UpdateArticlesOrderAsync(HelpArticleReorder reorder);
    Task UploadImageAsync(string filename, string mimeType, byte[] data);
}
