/*
 * Declares async operations on networks and their contents, and every member returns a Task. It
 * covers listing networks, create, read, update and delete, then adding, moving, updating and
 * removing nodes, reading and setting edges, and reading linked items through a FilterModel.
 */
namespace Attain.Core.Contract.Utility;

using Attain.Contract.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

public interface INetworksUtilityService : IUtilityService, IServiceWithCache
{
    /* network */
    Task<IList<NetworkItemModel>> GetListAsync(int? workspaceId = null);
    Task<IList<NetworkItemModel>> GetForAchievementAsync(int achId);
    Task<NetworkModel> GetAsync(int id);
    Task<NetworkModel> CreateAsync(NetworkModel model);
    Task<NetworkModel> UpdateAsync(NetworkModel model);
    Task<bool> DeleteAsync(int id);

    /* nodes */
    Task<NetworkNodesAddedModel> AddNodesAsync(int networkId, IList<NetworkNodeAddModel> items);
    Task<bool> MoveNodesAsync(int networkId, IList<NetworkNodeMoveModel> moves);
    Task<NetworkNodeModel> UpdateNodeAsync(int networkId, NetworkNodeModel node);
    Task<bool> RemoveNodesAsync(int networkId, IList<int> nodeIds);

    Task<IList<NetworkEdgeModel>> GetEdgesAsync(int networkId);

    Task<NetworkEdgeSetModel> SetEdgeAsync(int networkId, NetworkEdgeSetModel edge);

    /* linked items */
    Task<NetworkLinkedItemsModel> GetLinkedItemsAsync(int networkId, string type, int itemId, FilterModel filter);
}
