/*
 * Exposes the help-category operations as a scoped core service. Each method carries a LogBefore
 * message, forwards its arguments to ICategoryUtilityService and returns that result unchanged.
 * The class holds no state beyond the injected utility service, so validation, exceptions and
 * database work all come from CategoryUtilityService.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.Help.Contract;
using Attain.Module.Help.Core.Utility;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Help.Core.Services;

[ServiceExport(typeof(ICategoryService), typeof(ICoreService), DependencyScope.Scoped)]
[ServiceFilter]
public class CategoryService : HelpCoreService, ICategoryService
{
    private readonly ICategoryUtilityService _categoryUtilityService;

    /// <summary>
    /// The utility service is injected alongside the shared dependencies, and both classes build on
    /// the same HelpCoreDependencies type.
    /// </summary>
    public CategoryService(HelpCoreDependencies dependencies, ICategoryUtilityService categoryUtilityService)
        : base(dependencies)
    {
        _categoryUtilityService = categoryUtilityService;
    }

    [LogBefore("check whether the help category '{Category}' exists")]
    public async Task<bool> CheckIfExistsAsync(string Category) =>
        await _categoryUtilityService.CheckIfExistsAsync(Category);

    [LogBefore("get the default help category")]
    public async Task<HelpCategoryModel> GetDefaultCategoryAsync() =>
        await _categoryUtilityService.GetDefaultCategoryAsync();

    [LogBefore("get all help categories")]
    public async Task<ICollection<HelpCategoryModel>> GetAllCategoriesAsync() =>
        await _categoryUtilityService.GetAllCategoriesAsync();

    /// <summary>
    /// An unknown id reaches the caller as the ArgumentException thrown by
    /// CategoryUtilityService.Find.
    /// </summary>
    [LogBefore("get the help category #{id}")]
    public async Task<HelpCategoryModel> GetCategoryAsync(int id) =>
        await _categoryUtilityService.GetCategoryAsync(id);

    [LogBefore("get the help category '{slug}'")]
    public async Task<HelpCategoryModel> GetCategoryAsync(string slug) =>
        await _categoryUtilityService.GetCategoryAsync(slug);

    [LogBefore("create the help category '{Category.slug}'")]
    public async Task<HelpCategoryModel> CreateCategoryAsync(HelpCategoryModel Category) =>
        await _categoryUtilityService.CreateCategoryAsync(Category);

    [LogBefore("update the help category #{model.id}")]
    public async Task<HelpCategoryModel> UpdateCategoryAsync(HelpCategoryModel model) =>
        await _categoryUtilityService.UpdateCategoryAsync(model);

    /// <summary>
    /// The utility unlinks the articles and resources of the category, rather than deleting them,
    /// before it removes the category row.
    /// </summary>
    [LogBefore("delete the help category #{id}")]
    public async Task DeleteCategoryAsync(int id) =>
        await _categoryUtilityService.DeleteCategoryAsync(id);
}
