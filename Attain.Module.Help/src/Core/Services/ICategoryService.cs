/*
 * Async contract for reading and maintaining help categories, looked up by numeric id or by slug,
 * with an existence check and a default category; it also takes on the core-service and cache
 * interfaces it extends.
 */
using Attain.Core.Contract;
using Attain.Module.Help.Contract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Module.Help.Core.Services;

public interface ICategoryService : ICoreService, IServiceWithCache
{
    Task<bool> CheckIfExistsAsync(string Category);
    Task<HelpCategoryModel> GetDefaultCategoryAsync();
    Task<ICollection<HelpCategoryModel>> GetAllCategoriesAsync();
    Task<HelpCategoryModel> GetCategoryAsync(int id);
    Task<HelpCategoryModel> GetCategoryAsync(string slug);
    Task<HelpCategoryModel> CreateCategoryAsync(HelpCategoryModel Category);
    Task<HelpCategoryModel> UpdateCategoryAsync(HelpCategoryModel model);
    Task DeleteCategoryAsync(int id);
}
