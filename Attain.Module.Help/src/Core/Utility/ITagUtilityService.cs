/*
 * Tag operations in async and sync pairs, eight of each, whose async half has the same names as
 * the tag service contract.
 */
using Attain.Core.Contract;
using Attain.Module.Help.Contract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Module.Help.Core.Utility;

public interface ITagUtilityService : IHelpCoreUtilityService, IServiceWithCache
{
    #region Async

    Task<bool> CheckIfExistsAsync(string tag);
    Task<HelpTagModel> GetDefaultTagAsync();
    Task<ICollection<HelpTagModel>> GetAllTagsAsync();
    Task<HelpTagModel> GetTagAsync(int id);
    Task<HelpTagModel> GetTagAsync(string slug);
    Task<HelpTagModel> CreateTagAsync(HelpTagModel tag);
    Task<HelpTagModel> UpdateTagAsync(HelpTagModel model);
    Task DeleteTagAsync(int id);

    #endregion

    #region Sync

    /// <summary>
    /// Neither delete variant reports whether a tag was removed: the sync one returns void and the
    /// async one a bare Task.
    /// </summary>
    bool CheckIfExists(string tag);
    HelpTagModel GetDefaultTag();
    ICollection<HelpTagModel> GetAllTags();
    HelpTagModel GetTag(int id);
    HelpTagModel GetTag(string slug);
    HelpTagModel CreateTag(HelpTagModel tag);
    HelpTagModel UpdateTag(HelpTagModel model);
    void DeleteTag(int id);

    #endregion
}
