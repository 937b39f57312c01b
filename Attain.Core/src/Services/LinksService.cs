/*
 * Handles links between core items in a request-scoped service: creating, updating, deleting and
 * reading a CoreItemLinkModel, checking for relation loops and listing link types. Every method
 * forwards its arguments to Utility.Links. The async ones await it, while GetLinkTypes wraps a
 * synchronous Utility.Links result in a completed task.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services;

[ServiceExport(typeof(ILinksService), typeof(ICoreService), DependencyScope.RequestScoped), ServiceFilter]
public class LinksService(CoreDependencies coreDependencies) : CoreService(coreDependencies), ILinksService
{
    /// <summary>
    /// T only types tempLinks and must derive from CoreItemModel. When tempLinks is omitted, the
    /// compiler cannot infer T from null, so callers must name T explicitly. tempLinks and
    /// updatingLink default to null and are passed on unchanged.
    /// </summary>
    [LogBefore("check whether a relation loop exists between parent #{parentId} and child #{childId} of type '{type}'")]
    public async Task<bool> RelationLoopExistsAsync<T>(int parentId, int childId, string type, IList<T> tempLinks = null, Tuple<int, int> updatingLink = null) where T : CoreItemModel
    {
        return await Utility.Links.RelationLoopExistsAsync(parentId, childId, type, tempLinks, updatingLink);
    }

    /// <summary>
    /// Create, delete, update and get share one CoreItemLinkModel parameter and return the model
    /// that Utility.Links gives back for it.
    /// </summary>
    [LogBefore("create link between parent #{coreItemLink.ParentId} and child #{coreItemLink.ChildId}")]
    public async Task<CoreItemLinkModel> CreateAsync(CoreItemLinkModel coreItemLink)
    {
        return await Utility.Links.CreateAsync(coreItemLink);
    }

    [LogBefore("delete link between parent #{coreItemLink.ParentId} and child #{coreItemLink.ChildId}")]
    public async Task<CoreItemLinkModel> DeleteAsync(CoreItemLinkModel coreItemLink)
    {
        return await Utility.Links.DeleteAsync(coreItemLink);
    }

    [LogBefore("update link between parent #{coreItemLink.ParentId} and child #{coreItemLink.ChildId}")]
    public async Task<CoreItemLinkModel> UpdateAsync(CoreItemLinkModel coreItemLink)
    {
        return await Utility.Links.UpdateAsync(coreItemLink);
    }

    [LogBefore("get link between parent #{coreItemLink.ParentId} and child #{coreItemLink.ChildId}")]
    public async Task<CoreItemLinkModel> GetAsync(CoreItemLinkModel coreItemLink)
    {
        return await Utility.Links.GetAsync(coreItemLink);
    }

    [LogBefore("get achievement linking data for parent #{parentId} ('{parentType}') and child #{childId} ('{childType}')")]
    public async Task<CoreItemLinkModel> GetAchievementLinkingDataAsync(int parentId, string parentType, int childId, string childType)
    {
        return await Utility.Links.GetAchievementLinkingDataAsync(parentId, parentType, childId, childType);
    }

    /// <summary>
    /// Utility.Links.GetLinkTypes runs synchronously on the calling thread before Task.FromResult
    /// wraps its result, so awaiting this method never yields. An exception thrown by that call is
    /// captured by this async method and surfaces through the returned task.
    /// </summary>
    [LogBefore("get link types for item types #{item1TypeId} and #{item2TypeId}, including disabled: {includeDisabled}")]
    public async Task<ICollection<LinkTypeModel>> GetLinkTypes(int item1TypeId, int item2TypeId, bool includeDisabled)
    {
        return await Task.FromResult(Utility.Links.GetLinkTypes(item1TypeId, item2TypeId, includeDisabled));
    }
}
