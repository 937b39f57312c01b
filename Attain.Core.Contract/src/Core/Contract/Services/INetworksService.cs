using Attain.Contract.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Services
{
    public interface INetworksService : ICoreService, IServiceWithCache
    {
        /// <summary>
        /// Gets a complete list of Networks
        /// </summary>
        /// <returns>List of Network Items</returns>
        Task<IList<NetworkItemModel>> GetListAsync(int? workspaceId = null);

        /// <summary>
        /// Gets a complete list of Networks linked to the provided achievement
        /// </summary>
        /// <param name="achId">Achievement ID</param>
        /// <returns>List of Network Items</returns>
        Task<IList<NetworkItemModel>> GetForAchievementAsync(int achId);

        /// <summary>
        /// Returns the Network object
        /// </summary>
        /// <param name="id">Id of the Network</param>
        /// <returns>Network Object</returns>
        Task<NetworkModel> GetAsync(int id);

        /// <summary>
        /// Creates a Network and associated records.
        /// </summary>
        /// <param name="model">Network to create.</param>
        /// <returns>Network</returns>
        Task<NetworkModel> CreateAsync(NetworkModel model);

        /// <summary>
        /// Updates a Network
        /// </summary>
        /// <param name="model">Network to update</param>
        /// <returns>Network</returns>
        Task<NetworkModel> UpdateAsync(NetworkModel model);

        /// <summary>
        /// Deletes a Network
        /// </summary>
        /// <param name="id">Network Id to delete</param>
        /// <returns>Boolean</returns>
        Task<bool> DeleteAsync(int id);

        /// <summary>
        /// Add Nodes to the Network
        /// </summary>
        /// <param name="networkId">Network Id</param>
        /// <param name="items">List of Nodes to add</param>
        /// <returns>List of added noes with Ids</returns>
        Task<NetworkNodesAddedModel> AddNodesAsync(int networkId, IList<NetworkNodeAddModel> items);

        /// <summary>
        /// Move Network Nodes (Change the Parent Id)
        /// </summary>
        /// <param name="networkId">Network Id</param>
        /// <param name="moves">List of Node Moves information</param>
        /// <returns>True if all moves were successful </returns>
        Task<bool> MoveNodesAsync(int networkId, IList<NetworkNodeMoveModel> moves);

        /// <summary>
        /// Updates a Network Node
        /// </summary>
        /// <param name="networkId">Used for validation that the provided Node is for the provided Network Id</param>
        /// <param name="node">Node to update</param>
        /// <returns>Updated Node</returns>
        Task<NetworkNodeModel> UpdateNodeAsync(int networkId, NetworkNodeModel node);

        /// <summary>
        /// Removes Nodes from Network
        /// </summary>
        /// <param name="networkId">Network Id</param>
        /// <param name="nodeIds">List of Nodes Ids to remove.</param>
        /// <returns>True if all were successful</returns>
        Task<bool> RemoveNodesAsync(int networkId, IList<int> nodeIds);

        /// <summary>
        /// Gets the Edges in the Network
        /// </summary>
        /// <param name="networkId">Network Id</param>
        /// <returns>A collection of Edges</returns>
        Task<IList<NetworkEdgeModel>> GetEdgesAsync(int networkId);

        /// <summary>
        /// Sets an Edges in the Network
        /// </summary>
        /// <param name="networkId">Network Id</param>
        /// <param name="edge">Edge to set</param>
        /// <returns>The set Edge</returns>
        Task<NetworkEdgeSetModel> SetEdgeAsync(int networkId, NetworkEdgeSetModel edge);

        /// <summary>
        /// Get the linked items for a specific network node.
        /// </summary>
        /// <param name="networkId">Network id</param>
        /// <param name="type">Item type</param>
        /// <param name="itemId">Object Id</param>
        Task<NetworkLinkedItemsModel> GetLinkedItemsAsync(int networkId, string type, int itemId, FilterModel filter);
    }
}
