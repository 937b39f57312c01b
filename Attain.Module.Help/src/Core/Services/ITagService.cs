/*
 * Async contract for help article tags, shaped like the category service: an existence check, a
 * default tag, the full list, lookup by id or slug, and create, update and delete.
 */
using Attain.Core.Contract;
using Attain.Module.Help.Contract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Module.Help.Core.Services;

public interface ITagService : ICoreService, IServiceWithCache
{
    Task<bool> CheckIfExistsAsync(string tag);
    Task<HelpTagModel> GetDefaultTagAsync();
    Task<ICollection<HelpTagModel>> GetAllTagsAsync();
    Task<HelpTagModel> GetTagAsync(int id);
    Task<HelpTagModel> GetTagAsync(string slug);
    Task<HelpTagModel> CreateTagAsync(HelpTagModel tag);
    Task<HelpTagModel> UpdateTagAsync(HelpTagModel model);
    Task DeleteTagAsync(int id);
}
