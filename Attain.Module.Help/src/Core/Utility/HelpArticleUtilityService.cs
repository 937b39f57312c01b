/*
 * Serves the help articles with their categories and tags, plus the help resources, and writes
 * article creations, edits, deletions, reorders and image uploads. Each Async method runs its
 * synchronous counterpart before its first await and wraps the result in an already completed
 * task, so any exception thrown there is carried by the returned task. Reads go through the
 * untracked queries Articles() and Resources(), which load the related rows that the model
 * mappings read. Edits call Modify on a tracked row before setting its fields. Each write that
 * goes ahead ends in exactly one SaveChanges call, and CreateArticle and UpdateArticle then return
 * the article as re-read through GetArticle.
 */
using Attain.Contract;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.Help.Contract;
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Help.Core.Utility;

/// <summary>
/// Reads and maintains the help articles (<see cref="CORHelp"/>) with their categories and tags,
/// and reads the help resources.
/// </summary>
[ServiceExport(typeof(IHelpArticleUtilityService), typeof(IHelpCoreUtilityService))]
[ServiceFilter]
public class HelpArticleUtilityService : HelpCoreUtilityService, IHelpArticleUtilityService
{
    /// <summary>
    /// The category whose articles are shown as compact inline help.
    /// </summary>
    private const string CompactInlineHelpCategory = "compact-inline-help";

    /// <summary>
    /// The categories whose articles are inline help.
    /// </summary>
    private static readonly string[] InlineHelpCategories = ["inline-help", CompactInlineHelpCategory];

    /// <summary>
    /// The class keeps no state of its own apart from the two category constants above.
    /// </summary>
    public HelpArticleUtilityService(HelpCoreDependencies coreDependencies) : base(coreDependencies)
    {
    }

    #region Async

    /// <summary>
    /// The synchronous method is evaluated on the calling thread, so the database work is done by
    /// the time the task is returned.
    /// </summary>
    [LogBefore("get the default help article")]
    public async Task<HelpArticleModel> GetDefaultArticleAsync()
        => await Task.FromResult(GetDefaultArticle());

    /// <summary>
    /// An unknown ID faults the task with ArgumentException, whereas FindArticleAsync gives null
    /// for the same ID.
    /// </summary>
    [LogBefore("get the help article #{id}")]
    public async Task<HelpArticleModel> GetArticleAsync(int id)
        => await Task.FromResult(GetArticle(id));

    [LogBefore("get the help article '{slug}'")]
    public async Task<HelpArticleModel> GetArticleAsync(string slug)
        => await Task.FromResult(GetArticle(slug));

    [LogBefore("find the help article #{id}")]
    public async Task<HelpArticleModel> FindArticleAsync(int id)
        => await Task.FromResult(FindArticle(id));

    [LogBefore("find the help article '{slug}'")]
    public async Task<HelpArticleModel> FindArticleAsync(string slug)
        => await Task.FromResult(FindArticle(slug));

    /// <summary>
    /// This never yields null. A slug that is unknown, or that belongs to an article outside both
    /// inline categories, gives an empty model.
    /// </summary>
    [LogBefore("get the inline help article '{id}'")]
    public async Task<HelpArticleModel> GetInlineOrDefaultAsync(string id)
        => await Task.FromResult(GetInlineOrDefault(id));

    /// <summary>
    /// An article only counts when its category has Special set; otherwise the result is an empty
    /// model, not null.
    /// </summary>
    [LogBefore("get the special help article '{id}'")]
    public async Task<HelpArticleModel> GetSpecialOrDefaultAsync(string id)
        => await Task.FromResult(GetSpecialOrDefault(id));

    [LogBefore("get all help articles")]
    public async Task<ICollection<HelpArticleItemModel>> GetArticlesAsync()
        => await Task.FromResult(GetArticles());

    [LogBefore("get the help articles of category #{catergoryId}")]
    public async Task<ICollection<HelpArticleItemModel>> GetArticlesByCategoryAsync(int catergoryId)
        => await Task.FromResult(GetArticlesByCategory(catergoryId));

    [LogBefore("get the help articles of category '{slug}'")]
    public async Task<ICollection<HelpArticleItemModel>> GetArticlesByCategoryAsync(string slug)
        => await Task.FromResult(GetArticlesByCategory(slug));

    [LogBefore("get the help articles of tag #{tagId}")]
    public async Task<ICollection<HelpArticleItemModel>> GetArticlesByTagAsync(int tagId)
        => await Task.FromResult(GetArticlesByTag(tagId));

    [LogBefore("get the help articles of tag '{slug}'")]
    public async Task<ICollection<HelpArticleItemModel>> GetArticlesByTagAsync(string slug)
        => await Task.FromResult(GetArticlesByTag(slug));

    [LogBefore("get the help resource #{id}")]
    public async Task<HelpResourceModel> GetResourceAsync(int id)
        => await Task.FromResult(GetResource(id));

    [LogBefore("get the help resource '{link}'")]
    public async Task<HelpResourceModel> GetResourceAsync(string link)
        => await Task.FromResult(GetResource(link));

    [LogBefore("get the help categories")]
    public async Task<ICollection<HelpCategoryModel>> GetCategoriesAsync()
        => await Task.FromResult(GetCategories());

    [LogBefore("get the help tags")]
    public async Task<ICollection<HelpTagModel>> GetTagsAsync()
        => await Task.FromResult(GetTags());

    [LogBefore("get the slugs of the help articles of category '{categorySlug}'")]
    public async Task<string[]> GetsArticleSlugsByCategoryAsync(string categorySlug)
        => await Task.FromResult(GetsArticleSlugsByCategory(categorySlug));

    /// <summary>
    /// Called with no slugs, categorySlugs is an empty array, so no article matches and the result
    /// is empty.
    /// </summary>
    [LogBefore("get the inline help of the categories {categorySlugs}")]
    public async Task<SlugContentModel[]> GetInlineHelpByCategoryAsync(params string[] categorySlugs)
        => await Task.FromResult(GetInlineHelpByCategory(categorySlugs));

    [LogBefore("create the help article '{model.slug}'")]
    public async Task<HelpArticleModel> CreateArticleAsync(HelpArticleModel model)
        => await Task.FromResult(CreateArticle(model));

    [LogBefore("update the help article #{model.id}")]
    public async Task<HelpArticleModel> UpdateArticleAsync(HelpArticleModel model)
        => await Task.FromResult(UpdateArticle(model));

    /// <summary>
    /// An unknown slug gives false rather than an exception.
    /// </summary>
    [LogBefore("delete the help article '{slug}'")]
    public async Task<bool> DeleteArticleAsync(string slug)
        => await Task.FromResult(DeleteArticle(slug));

    /// <summary>
    /// Gives false, with nothing saved, when any listed ID is not an article.
    /// </summary>
    [LogBefore("reorder the help articles under #{reorder.parentId}")]
    public async Task<bool> UpdateArticlesOrderAsync(HelpArticleReorder reorder)
        => await Task.FromResult(UpdateArticlesOrder(reorder));

    /// <summary>
    /// UploadImage returns nothing, so there is no result to wrap, and awaiting Task.CompletedTask
    /// finishes without yielding.
    /// </summary>
    [LogBefore("upload the help image '{filename}'")]
    public async Task UploadImageAsync(string filename, string mimeType, byte[] data)
    {
        UploadImage(filename, mimeType, data);
        await Task.CompletedTask;
    }

    #endregion

    #region sync

    /// <summary>
    /// A new, empty article.
    /// </summary>
    public HelpArticleModel GetDefaultArticle()
        => new HelpArticleModel();

    /// <exception cref="ArgumentException">No article has the ID.</exception>
    public HelpArticleModel GetArticle(int id)
        => FindArticle(id)
           ?? throw new ArgumentException($"The ID={id} of the help article is not valid.", nameof(id));

    /// <exception cref="ArgumentException">No article has the slug.</exception>
    public HelpArticleModel GetArticle(string slug)
        => FindArticle(slug)
           ?? throw new ArgumentException($"The help article '{slug}' does not exist.", nameof(slug));

    /// <summary>
    /// The article with the ID, or null.
    /// </summary>
    public HelpArticleModel FindArticle(int id)
        => Db.Set<CORHelp>().GetById(id)?.ToArticleModel();

    /// <summary>
    /// The article with the slug, or null.
    /// </summary>
    public HelpArticleModel FindArticle(string slug)
        => Db.Set<CORHelp>().GetBySlug(slug)?.ToArticleModel();

    /// <summary>
    /// The inline help article with the slug <paramref name="id"/>, or the default article.
    /// </summary>
    public HelpArticleModel GetInlineOrDefault(string id)
        => Articles()
               .FirstOrDefault(a => a.Slug == id && InlineHelpCategories.Contains(a.Category.Slug))
               ?.ToArticleModel()
           ?? GetDefaultArticle();

    /// <summary>
    /// The article with the slug <paramref name="id"/> in a special category, or the default article.
    /// </summary>
    public HelpArticleModel GetSpecialOrDefault(string id)
        => Articles()
               .FirstOrDefault(a => a.Slug == id && a.Category.Special)
               ?.ToArticleModel()
           ?? GetDefaultArticle();

    /// <summary>
    /// The rows keep the order of Articles() and are mapped with ToArticleItemModel only after the
    /// query has run, as in the other list methods below.
    /// </summary>
    public ICollection<HelpArticleItemModel> GetArticles()
        => ToItems(Articles());

    /// <summary>
    /// Articles whose CategoryId has no value never match a category ID.
    /// </summary>
    public ICollection<HelpArticleItemModel> GetArticlesByCategory(int catergoryId)
        => ToItems(Articles().Where(a => a.CategoryId == catergoryId));

    public ICollection<HelpArticleItemModel> GetArticlesByCategory(string slug)
        => ToItems(Articles().Where(a => a.Category.Slug == slug));

    /// <summary>
    /// An article linked to the tag appears once, because Any tests its links without multiplying
    /// rows.
    /// </summary>
    public ICollection<HelpArticleItemModel> GetArticlesByTag(int tagId)
        => ToItems(Articles().Where(a => a.Tags.Any(t => t.TagId == tagId)));

    /// <summary>
    /// This matches through each link's Tag navigation, which Articles() loads.
    /// </summary>
    public ICollection<HelpArticleItemModel> GetArticlesByTag(string slug)
        => ToItems(Articles().Where(a => a.Tags.Any(t => t.Tag.Slug == slug)));

    /// <exception cref="ArgumentException">No resource has the ID.</exception>
    public HelpResourceModel GetResource(int id)
        => (Resources().FirstOrDefault(r => r.Id == id)
            ?? throw new ArgumentException($"The ID={id} of the help resource is not valid.", nameof(id)))
            .ToModel();

    /// <exception cref="ArgumentException">No resource has the link.</exception>
    public HelpResourceModel GetResource(string link)
        => (Resources().FirstOrDefault(r => r.Link == link)
            ?? throw new ArgumentException($"The help resource '{link}' does not exist.", nameof(link)))
            .ToModel();

    /// <summary>
    /// Categories are sorted by Title in the query; AsEnumerable makes ToModel run in memory on the
    /// loaded rows.
    /// </summary>
    public ICollection<HelpCategoryModel> GetCategories()
        => Db.Set<HelpCategory>().AsNoTracking()
            .OrderBy(c => c.Title)
            .AsEnumerable()
            .Select(c => c.ToModel())
            .ToList();

    /// <summary>
    /// This gives the same list as TagUtilityService.GetAllTags: all tags by Title, mapped in
    /// memory.
    /// </summary>
    public ICollection<HelpTagModel> GetTags()
        => Db.Set<HelpTag>().AsNoTracking()
            .OrderBy(t => t.Title)
            .AsEnumerable()
            .Select(t => t.ToModel())
            .ToList();

    /// <summary>
    /// The slugs of the articles of the category, in article order.
    /// </summary>
    public string[] GetsArticleSlugsByCategory(string categorySlug)
        => Db.Set<CORHelp>().AsNoTracking()
            .Where(a => a.Category.Slug == categorySlug)
            .OrderBy(a => a.Order)
            .Select(a => a.Slug)
            .ToArray();

    /// <summary>
    /// Slug and content of the articles of the categories, in article order; the articles of the
    /// compact inline help category are marked compact.
    /// </summary>
    public SlugContentModel[] GetInlineHelpByCategory(params string[] categorySlugs)
        => Db.Set<CORHelp>().AsNoTracking()
            .Where(a => categorySlugs.Contains(a.Category.Slug))
            .OrderBy(a => a.Order)
            .Select(a => new SlugContentModel
            {
                Slug = a.Slug,
                Content = a.Content,
                Compact = a.Category.Slug == CompactInlineHelpCategory,
            })
            .ToArray();

    public HelpArticleModel CreateArticle(HelpArticleModel model)
    {
        // `model.category?.id > 0` is false both for a missing category (null > 0) and for an ID
        // of 0, so either case stores null. Tag links come from TagIdsOf, so each positive tag ID
        // gets exactly one link.
        var entity = new CORHelp
        {
            Title = model.title,
            Slug = model.slug,
            Content = model.content,
            Order = model.order,
            ParentArticleId = model.parentId,
            CategoryId = model.category?.id > 0 ? model.category.id : null,
            Tags = TagIdsOf(model).Select(tagId => new CORHelpToTag { TagId = tagId }).ToList(),
        };
        Db.Set<CORHelp>().Add(entity);
        Db.SaveChanges();
        // The saved row is read back through GetArticle, so the caller gets the stored state with
        // the row's ID.
        return GetArticle(entity.Id);
    }

    /// <summary>
    /// Updates the article's fields and links it to exactly the tags of the model.
    /// </summary>
    /// <exception cref="ArgumentException">No article has the ID of the model.</exception>
    public HelpArticleModel UpdateArticle(HelpArticleModel model)
    {
        // This throws before anything is changed when no article has model.id.
        var entity = Db.Set<CORHelp>().GetById(model.id)
                     ?? throw new ArgumentException($"The ID={model.id} of the help article is not valid.", nameof(model.id));
        Db.Set<CORHelp>().Modify(entity);
        entity.Title = model.title;
        entity.Slug = model.slug;
        entity.Content = model.content;
        entity.Order = model.order;
        entity.ParentArticleId = model.parentId;
        // The same category rule applies as in CreateArticle: no category, or an ID of zero or
        // less, clears CategoryId.
        entity.CategoryId = model.category?.id > 0 ? model.category.id : null;

        // tagIds is the wanted set. For example, existing links {1,2} and model tags [2,3,3] give
        // tagIds [2,3]: the link to 1 is removed, a link to 3 is added and the link to 2 is kept.
        var tagIds = TagIdsOf(model);
        // ToList copies the links that will be dropped, so the loop does not enumerate entity.Tags
        // while links are being removed.
        foreach (var link in entity.Tags.Where(l => !tagIds.Contains(l.TagId)).ToList())
        {
            Db.Set<CORHelpToTag>().Remove(link);
        }
        // A link is added only for a wanted tag that is not linked yet. Links removed above carry
        // tag IDs outside tagIds, so whether they still sit in entity.Tags does not change this
        // test.
        foreach (var tagId in tagIds.Where(tagId => entity.Tags.All(l => l.TagId != tagId)))
        {
            Db.Set<CORHelpToTag>().Add(new CORHelpToTag { HelpId = entity.Id, TagId = tagId });
        }
        // One save writes the field changes, the removed links and the added links together.
        Db.SaveChanges();
        return GetArticle(entity.Id);
    }

    /// <summary>
    /// Deletes the article and its tag links; its sub-articles move up to its parent. False when
    /// no article has the slug.
    /// </summary>
    public bool DeleteArticle(string slug)
    {
        var entity = Db.Set<CORHelp>().GetBySlug(slug);
        if (entity == null)
            return false;
        // Only direct children are moved, up to the deleted article's own ParentArticleId, so none
        // is left pointing at the removed row. For example, deleting B in A > B > C puts C under
        // A, while C's own children stay under C.
        foreach (var child in Db.Set<CORHelp>().Where(a => a.ParentArticleId == entity.Id).ToList())
        {
            Db.Set<CORHelp>().Modify(child);
            child.ParentArticleId = entity.ParentArticleId;
        }
        // The tag links are removed alongside the article, and the same SaveChanges writes them
        // with the re-parenting.
        Db.Set<CORHelpToTag>().RemoveMany(l => l.HelpId == entity.Id);
        Db.Set<CORHelp>().Remove(entity);
        Db.SaveChanges();
        return true;
    }

    /// <summary>
    /// Puts the articles under the parent of <paramref name="reorder"/>, ordered as listed. False,
    /// and nothing changed, when an ID is not an article.
    /// </summary>
    public bool UpdateArticlesOrder(HelpArticleReorder reorder)
    {
        // A null list counts as empty: nothing is loaded or changed, yet SaveChanges is still
        // called and the result is true.
        var ids = reorder.articlesIds ?? [];
        // One query loads every listed article as tracked rows, keyed by ID. A repeated ID still
        // maps to a single row.
        var articles = Db.Set<CORHelp>().Where(a => ids.Contains(a.Id)).ToDictionary(a => a.Id);
        // The check runs before any change, so one unknown ID, such as 9 in [5,9], leaves every
        // article as it was.
        if (ids.Any(id => !articles.ContainsKey(id)))
            return false;
        // Order becomes the position in the list, starting at 0: [7,3,5] gives 7→0, 3→1, 5→2. With
        // a repeated ID, as in [4,4], the last position wins. Articles not listed keep their Order
        // and parent.
        for (var i = 0; i < ids.Length; i++)
        {
            var article = articles[ids[i]];
            Db.Set<CORHelp>().Modify(article);
            article.Order = i;
            article.ParentArticleId = reorder.parentId;
        }
        Db.SaveChanges();
        return true;
    }

    /// <summary>
    /// Stores an image under the link <paramref name="filename"/>.
    /// </summary>
    public void UploadImage(string filename, string mimeType, byte[] data)
    {
        // The file name becomes both Title and Link, so GetResource(string) finds the image by
        // that name. No category is set, and each upload draws a fresh DataId.
        Db.Set<HelpResource>().Add(new HelpResource
        {
            Title = filename,
            Type = HelpResourceType.Image,
            MimeType = mimeType,
            Size = data.LongLength,
            Link = filename,
            DataId = Guid.NewGuid(),
            ResourceData = new HelpResourceData { Data = data },
        });
        Db.SaveChanges();
    }

    #endregion

    /// <summary>
    /// This is the untracked base query for reads. It loads Category and each tag link with its Tag
    /// for the filters and mappings. ThenBy(Id) fixes the order of articles that share an Order, so
    /// FirstOrDefault picks the same row each time when several match.
    /// </summary>
    private IQueryable<CORHelp> Articles()
        => Db.Set<CORHelp>().AsNoTracking()
            .Include(a => a.Category)
            .Include(a => a.Tags).ThenInclude(t => t.Tag)
            .OrderBy(a => a.Order).ThenBy(a => a.Id);

    /// <summary>
    /// Category and ResourceData are loaded because ToModel copies both the category and the stored
    /// bytes.
    /// </summary>
    private IQueryable<HelpResource> Resources()
        => Db.Set<HelpResource>().AsNoTracking()
            .Include(r => r.Category)
            .Include(r => r.ResourceData);

    /// <summary>
    /// The query runs first; each row is then mapped in memory, keeping the query's order.
    /// </summary>
    private static ICollection<HelpArticleItemModel> ToItems(IQueryable<CORHelp> articles)
        => articles.AsEnumerable().Select(a => a.ToArticleItemModel()).ToList();

    /// <summary>
    /// For example, tags [{id 3}, null, {id 0}, {id 3}, {id 5}] give [3, 5]. A null tag list gives
    /// an empty list.
    /// </summary>
    private static List<int> TagIdsOf(HelpArticleModel model)
        => (model.tags ?? []).Where(t => t != null && t.id > 0).Select(t => t.id).Distinct().ToList();
}
