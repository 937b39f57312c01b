/*
 * Declares link operations between core items: looking up link types for a pair of item type ids,
 * checking for relation loops, and create, read, update and delete of CoreItemLinkModel, plus
 * achievement-to-achievement linking.
 */
namespace Attain.Core.Contract.Utility;

using Attain.Contract.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public interface ILinksUtilityService : IUtilityService, IServiceWithCache
{
    ICollection<LinkTypeModel> GetLinkTypes(int item1TypeId, int item2TypeId, bool includeDisabled);

    /// <summary>
    /// T must derive from CoreItemModel; tempLinks and updatingLink are optional and default to
    /// null.
    /// </summary>
    Task<bool> RelationLoopExistsAsync<T>(int parentId, int childId, string type, IList<T> tempLinks = null, Tuple<int, int> updatingLink = null) where T : CoreItemModel;
    Task<CoreItemLinkModel> CreateAsync(CoreItemLinkModel coreItemLink);
    Task<CoreItemLinkModel> DeleteAsync(CoreItemLinkModel coreItemLink);
    Task<CoreItemLinkModel> UpdateAsync(CoreItemLinkModel coreItemLink);
    Task<CoreItemLinkModel> GetAsync(CoreItemLinkModel coreItemLink);

    Task<CoreItemLinkModel> GetAchievementLinkingDataAsync(int parentId, string parentType, int childId, string childType);
    /// <summary>
    /// Returns a plain Task; bulkLoad defaults to false and generateSuggestions to true.
    /// </summary>
    Task CreateAchToAchLink(CoreItemLinkModel coreItemLink, bool bulkLoad = false, bool generateSuggestions = true);
}
