/*
 * Declares operations on links between core items: create, delete, update and get by link model, a
 * lookup by parent and child ids and types, link types for a pair of item type ids, and a relation
 * loop check.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
    public interface ILinksService : ICoreService, IServiceWithCache
    {
        /// <summary>
        /// tempLinks and updatingLink are optional and default to null; T must derive from
        /// CoreItemModel.
        /// </summary>
        Task<bool> RelationLoopExistsAsync<T>(int parentId, int childId, string type, IList<T> tempLinks = null, Tuple<int, int> updatingLink = null) where T : CoreItemModel;
        Task<CoreItemLinkModel> CreateAsync(CoreItemLinkModel coreItemLink);
        Task<CoreItemLinkModel> DeleteAsync(CoreItemLinkModel coreItemLink);
        Task<CoreItemLinkModel> UpdateAsync(CoreItemLinkModel coreItemLink);
        Task<CoreItemLinkModel> GetAsync(CoreItemLinkModel coreItemLink);

        //get link for desired parent and child, in the possible desired order
        Task<CoreItemLinkModel> GetAchievementLinkingDataAsync(int parentId, string parentType, int childId, string childType);

        Task<ICollection<LinkTypeModel>> GetLinkTypes(int item1TypeId, int item2TypeId, bool includeDisabled);
    }
}
