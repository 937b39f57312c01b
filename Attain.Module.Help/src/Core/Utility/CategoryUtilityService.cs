/*
 * Does the work behind CategoryService against the HelpCategory set of the Help database context.
 * Each async method runs its sync counterpart at once and wraps the result in a completed task, so
 * all database access is synchronous. Reads by slug use no tracking. Lookups by id go through the
 * private Find, which throws ArgumentException for an unknown id, and each write ends with one
 * SaveChanges.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.Help.Contract;
using Attain.Module.Help.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Help.Core.Utility;

/// <summary>
/// Reads and maintains the help categories (<see cref="HelpCategory"/>).
/// </summary>
[ServiceExport(typeof(ICategoryUtilityService), typeof(IHelpCoreUtilityService))]
[ServiceFilter]
public class CategoryUtilityService : HelpCoreUtilityService, ICategoryUtilityService
{
    public CategoryUtilityService(HelpCoreDependencies coreDependencies) : base(coreDependencies)
    {
    }

    #region Async

    /// <summary>
    /// The sync method runs before the await; an exception it throws is stored in the returned
    /// task, as for any async method.
    /// </summary>
    [LogBefore("check whether the help category '{Category}' exists")]
    public async Task<bool> CheckIfExistsAsync(string Category)
        => await Task.FromResult(CheckIfExists(Category));

    [LogBefore("get the default help category")]
    public async Task<HelpCategoryModel> GetDefaultCategoryAsync()
        => await Task.FromResult(GetDefaultCategory());

    [LogBefore("get all help categories")]
    public async Task<ICollection<HelpCategoryModel>> GetAllCategoriesAsync()
        => await Task.FromResult(GetAllCategories());

    [LogBefore("get the help category #{id}")]
    public async Task<HelpCategoryModel> GetCategoryAsync(int id)
        => await Task.FromResult(GetCategory(id));

    [LogBefore("get the help category '{slug}'")]
    public async Task<HelpCategoryModel> GetCategoryAsync(string slug)
        => await Task.FromResult(GetCategory(slug));

    [LogBefore("create the help category '{Category.slug}'")]
    public async Task<HelpCategoryModel> CreateCategoryAsync(HelpCategoryModel Category)
        => await Task.FromResult(CreateCategory(Category));

    [LogBefore("update the help category #{model.id}")]
    public async Task<HelpCategoryModel> UpdateCategoryAsync(HelpCategoryModel model)
        => await Task.FromResult(UpdateCategory(model));

    [LogBefore("delete the help category #{id}")]
    public async Task DeleteCategoryAsync(int id)
    {
        // Deletion runs synchronously, and the awaited completed task only keeps the async
        // signature.
        DeleteCategory(id);
        await Task.CompletedTask;
    }

    #endregion

    #region Sync

    /// <summary>
    /// Whether a category with the slug <paramref name="Category"/> exists.
    /// </summary>
    public bool CheckIfExists(string Category)
        => Db.Set<HelpCategory>().Any(c => c.Slug == Category);

    /// <summary>
    /// A new, empty category.
    /// </summary>
    public HelpCategoryModel GetDefaultCategory()
        => new HelpCategoryModel();

    /// <summary>
    /// Sorting by Title happens in the query; AsEnumerable then moves to memory, so ToModel runs on
    /// each row read. An empty set gives an empty list.
    /// </summary>
    public ICollection<HelpCategoryModel> GetAllCategories()
        => Db.Set<HelpCategory>().AsNoTracking()
            .OrderBy(c => c.Title)
            .AsEnumerable()
            .Select(c => c.ToModel())
            .ToList();

    /// <exception cref="ArgumentException">No category has the ID.</exception>
    public HelpCategoryModel GetCategory(int id)
        => Find(id).ToModel();

    /// <exception cref="ArgumentException">No category has the slug.</exception>
    public HelpCategoryModel GetCategory(string slug)
    {
        // If several rows share the slug, FirstOrDefault with no ordering returns one of them.
        var category = Db.Set<HelpCategory>().AsNoTracking().FirstOrDefault(c => c.Slug == slug);
        if (category == null)
            throw new ArgumentException($"The help category '{slug}' does not exist.", nameof(slug));
        return category.ToModel();
    }

    public HelpCategoryModel CreateCategory(HelpCategoryModel Category)
    {
        // Only the four content fields are copied and model.id is ignored, so the new row does not
        // take the caller's id.
        var entity = new HelpCategory
        {
            Title = Category.title,
            Slug = Category.slug,
            Special = Category.special,
            Description = Category.description,
        };
        Db.Set<HelpCategory>().Add(entity);
        // The save comes before ToModel, so the returned model reflects the entity as saved,
        // including any key assigned on save.
        Db.SaveChanges();
        return entity.ToModel();
    }

    /// <exception cref="ArgumentException">No category has the ID of the model.</exception>
    public HelpCategoryModel UpdateCategory(HelpCategoryModel model)
    {
        // Find runs first, so an unknown model.id throws before anything is marked; the
        // ArgumentException names the parameter "id".
        var entity = Find(model.id);
        // Modify is called before the fields change, and one SaveChanges writes all four.
        Db.Set<HelpCategory>().Modify(entity);
        entity.Title = model.title;
        entity.Slug = model.slug;
        entity.Special = model.special;
        entity.Description = model.description;
        Db.SaveChanges();
        return entity.ToModel();
    }

    /// <summary>
    /// Deletes the category; its articles and resources are left without a category.
    /// </summary>
    /// <exception cref="ArgumentException">No category has the ID.</exception>
    public void DeleteCategory(int id)
    {
        var entity = Find(id);
        // ToList reads every matching article before the loop changes them. For example, deleting
        // category 5 with two articles and one resource sets three CategoryId values to null and
        // removes one category row, all in the single SaveChanges below.
        foreach (var article in Db.Set<CORHelp>().Where(a => a.CategoryId == id).ToList())
        {
            Db.Set<CORHelp>().Modify(article);
            article.CategoryId = null;
        }
        foreach (var resource in Db.Set<HelpResource>().Where(r => r.CategoryId == id).ToList())
        {
            Db.Set<HelpResource>().Modify(resource);
            resource.CategoryId = null;
        }
        Db.Set<HelpCategory>().Remove(entity);
        Db.SaveChanges();
    }

    #endregion

    /// <summary>
    /// This lookup is tracked, unlike the slug read, so callers can change the returned entity and
    /// save it; a missing id throws instead of returning null.
    /// </summary>
    private HelpCategory Find(int id)
        => Db.Set<HelpCategory>().FirstOrDefault(c => c.Id == id)
           ?? throw new ArgumentException($"The ID={id} of the help category is not valid.", nameof(id));
}
