/*
 * Category operations offered in both async and sync form on top of the help utility base
 * interface. Each sync member matches an async one by name minus the Async suffix, and the async
 * half has the same names as the category service contract.
 */
using Attain.Core.Contract;
using Attain.Module.Help.Contract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Module.Help.Core.Utility;

public interface ICategoryUtilityService : IHelpCoreUtilityService, IServiceWithCache
{
    #region Async

    Task<bool> CheckIfExistsAsync(string Category);
    Task<HelpCategoryModel> GetDefaultCategoryAsync();
    Task<ICollection<HelpCategoryModel>> GetAllCategoriesAsync();
    Task<HelpCategoryModel> GetCategoryAsync(int id);
    Task<HelpCategoryModel> GetCategoryAsync(string slug);
    Task<HelpCategoryModel> CreateCategoryAsync(HelpCategoryModel Category);
    Task<HelpCategoryModel> UpdateCategoryAsync(HelpCategoryModel model);
    Task DeleteCategoryAsync(int id);

    #endregion

    #region Sync

    /// <summary>
    /// Sync variants return the value directly instead of a task, and DeleteCategory returns
    /// nothing.
    /// </summary>
    bool CheckIfExists(string Category);
    HelpCategoryModel GetDefaultCategory();
    ICollection<HelpCategoryModel> GetAllCategories();
    HelpCategoryModel GetCategory(int id);
    HelpCategoryModel GetCategory(string slug);
    HelpCategoryModel CreateCategory(HelpCategoryModel Category);
    HelpCategoryModel UpdateCategory(HelpCategoryModel model);
    void DeleteCategory(int id);

    #endregion
}
