/*
 * Exposes network canvases, their nodes, edges and linked items as a scoped service; each public
 * method first runs the account feature check for network layouts and then hands its arguments
 * unchanged to Utility.Networks, returning that result as is. The class is declared for export
 * under both INetworksService and ICoreService with DependencyScope.Scoped. No state is kept here
 * between calls; the only required order is that ValidateFeature runs before the delegated call.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services
{

    /// <summary>
    /// Network canvases. Every method first checks that the networks feature is enabled for the account.
    /// </summary>
	[ServiceFilter]
    [ServiceExport(typeof(INetworksService), typeof(ICoreService), DependencyScope.Scoped)]
    public class NetworksService : CoreService, INetworksService
    {
        /// <summary>
        /// AccountContext and Utility are not declared in this class, so they come from
        /// CoreService, which receives the CoreDependencies passed here.
        /// </summary>
        public NetworksService(CoreDependencies coreDependencies) : base(coreDependencies) { }

        /// <summary>
        /// Shared guard for every public method, so the feature test lives in one place; a new
        /// method should call it first in the same way.
        /// </summary>
        private void ValidateFeature()
        {
            // The feature is passed as the int value of FeatureType.LayoutNetwork.
            AccountContext.Service.ValidateFeature((int)FeatureType.LayoutNetwork);
        }

        [LogBefore("list network canvases of workspace '{workspaceId}'")]
        public async Task<IList<NetworkItemModel>> GetListAsync(int? workspaceId = null)
        {
            // Runs before the data call, so if the feature check throws, Utility.Networks is never
            // reached.
            ValidateFeature();
            // A null workspaceId is passed through as null; what it selects is decided by
            // Utility.Networks.
            return await Utility.Networks.GetListAsync(workspaceId);
        }

        [LogBefore("list network canvases containing achievement #{achId}")]
        public async Task<IList<NetworkItemModel>> GetForAchievementAsync(int achId)
        {
            ValidateFeature();
            return await Utility.Networks.GetForAchievementAsync(achId);
        }

        [LogBefore("get network canvas #{id}")]
        public async Task<NetworkModel> GetAsync(int id)
        {
            ValidateFeature();
            return await Utility.Networks.GetAsync(id);
        }

        [LogBefore("create network canvas")]
        public async Task<NetworkModel> CreateAsync(NetworkModel model)
        {
            ValidateFeature();
            return await Utility.Networks.CreateAsync(model);
        }

        [LogBefore("update network canvas")]
        public async Task<NetworkModel> UpdateAsync(NetworkModel model)
        {
            ValidateFeature();
            return await Utility.Networks.UpdateAsync(model);
        }

        [LogBefore("delete network canvas #{id}")]
        public async Task<bool> DeleteAsync(int id)
        {
            ValidateFeature();
            // The bool from Utility.Networks is returned unchanged as the outcome of the delete.
            return await Utility.Networks.DeleteAsync(id);
        }

        [LogBefore("add nodes to network canvas #{networkId}")]
        public async Task<NetworkNodesAddedModel> AddNodesAsync(int networkId, IList<NetworkNodeAddModel> items)
        {
            ValidateFeature();
            return await Utility.Networks.AddNodesAsync(networkId, items);
        }

        [LogBefore("move nodes of network canvas #{networkId}")]
        public async Task<bool> MoveNodesAsync(int networkId, IList<NetworkNodeMoveModel> moves)
        {
            ValidateFeature();
            return await Utility.Networks.MoveNodesAsync(networkId, moves);
        }

        [LogBefore("update node of network canvas #{networkId}")]
        public async Task<NetworkNodeModel> UpdateNodeAsync(int networkId, NetworkNodeModel node)
        {
            ValidateFeature();
            return await Utility.Networks.UpdateNodeAsync(networkId, node);
        }

        [LogBefore("remove nodes from network canvas #{networkId}")]
        public async Task<bool> RemoveNodesAsync(int networkId, IList<int> nodeIds)
        {
            ValidateFeature();
            return await Utility.Networks.RemoveNodesAsync(networkId, nodeIds);
        }

        [LogBefore("derive edges of network canvas #{networkId}")]
        public async Task<IList<NetworkEdgeModel>> GetEdgesAsync(int networkId)
        {
            ValidateFeature();
            return await Utility.Networks.GetEdgesAsync(networkId);
        }

        [LogBefore("set edge presentation on network canvas #{networkId}")]
        public async Task<NetworkEdgeSetModel> SetEdgeAsync(int networkId, NetworkEdgeSetModel edge)
        {
            ValidateFeature();
            return await Utility.Networks.SetEdgeAsync(networkId, edge);
        }

        [LogBefore("get items linked to {type} #{itemId} for network canvas #{networkId}")]
        public async Task<NetworkLinkedItemsModel> GetLinkedItemsAsync(int networkId, string type, int itemId, FilterModel filter)
        {
            ValidateFeature();
            return await Utility.Networks.GetLinkedItemsAsync(networkId, type, itemId, filter);
        }
    }
}
