/*
 * Manages network canvases and their nodes and edges through Core.Networks over authenticated
 * version 7 routes under api/v7/Network. Canvas-level actions list, read, create, update and
 * delete whole canvases, while node and edge actions take the canvas id from the route and the
 * changes from the JSON body. Linked is the one action with logic of its own: it resolves a
 * filter, optionally overrides its workspace, and then asks the service for items linked to a
 * node.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Contract.Models;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Api.Controllers;

[Authorize]
[ApiController]
[Route("api/v{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class NetworkController(ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies) : AttainController(coreServices, coreDependencies)
{
    [HttpGet("list")]
    [LogException("get a list of network canvases")]
    public async Task<IList<NetworkItemModel>> List(int? workspaceId = null)
    {
        // A missing workspaceId reaches GetListAsync as null.
        return await Core.Networks.GetListAsync(workspaceId);
    }

    [HttpGet("forach/{achId}")]
    [LogException("get network canvases for an achievement")]
    public async Task<IList<NetworkItemModel>> ForAchievement(int achId)
    {
        return await Core.Networks.GetForAchievementAsync(achId);
    }

    [HttpGet("get/{id}")]
    [LogException("get network canvas")]
    public async Task<NetworkModel> Get(int id)
    {
        return await Core.Networks.GetAsync(id);
    }

    [HttpPost("create")]
    [LogException("create network canvas")]
    public async Task<NetworkModel> Create([FromBody] NetworkModel model)
    {
        return await Core.Networks.CreateAsync(model);
    }

    [HttpPost("update")]
    [LogException("update network canvas")]
    public async Task<NetworkModel> Update([FromBody] NetworkModel model)
    {
        return await Core.Networks.UpdateAsync(model);
    }

    /// <summary>
    /// Deletion is exposed as a GET and returns the service's bool result.
    /// </summary>
    [HttpGet("delete/{id}")]
    [LogException("delete network canvas")]
    public async Task<bool> Delete(int id)
    {
        return await Core.Networks.DeleteAsync(id);
    }

    [HttpPost("{id}/nodes/add")]
    [LogException("add nodes to network canvas")]
    public async Task<NetworkNodesAddedModel> AddNodes(int id, [FromBody] IList<NetworkNodeAddModel> items)
    {
        // The canvas id comes from the route and the nodes to add from the body; the response is
        // the service's NetworkNodesAddedModel.
        return await Core.Networks.AddNodesAsync(id, items);
    }

    [HttpPost("{id}/nodes/move")]
    [LogException("move nodes of network canvas")]
    public async Task<bool> MoveNodes(int id, [FromBody] IList<NetworkNodeMoveModel> moves)
    {
        return await Core.Networks.MoveNodesAsync(id, moves);
    }

    [HttpPost("{id}/nodes/update")]
    [LogException("update node of network canvas")]
    public async Task<NetworkNodeModel> UpdateNode(int id, [FromBody] NetworkNodeModel node)
    {
        return await Core.Networks.UpdateNodeAsync(id, node);
    }

    [HttpPost("{id}/nodes/remove")]
    [LogException("remove nodes from network canvas")]
    public async Task<bool> RemoveNodes(int id, [FromBody] IList<int> nodeIds)
    {
        return await Core.Networks.RemoveNodesAsync(id, nodeIds);
    }

    [HttpGet("{id}/edges")]
    [LogException("derive edges of network canvas")]
    public async Task<IList<NetworkEdgeModel>> Edges(int id)
    {
        return await Core.Networks.GetEdgesAsync(id);
    }

    [HttpPost("{id}/linked/{type}/{itemId}")]
    [LogException("get linked items for network canvas")]
    public async Task<NetworkLinkedItemsModel> Linked(int id, string type, int itemId, [FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] FilterModel filter, int fav = 0, string custom = null, int? workspaceId = null)
    {
        // An empty body is allowed and binds filter to null; then the filter is resolved from the
        // fav and custom query values for the network view over Achievements. A posted filter is
        // used as is.
        var settings = filter ?? await Core.Filters.GetFilterForFavoriteOrOptionsAsync(fav, custom, "network", "Achievements");
        // A workspaceId in the query overrides the filter's WorkspaceId whichever way the filter
        // was obtained; for example workspaceId=3 sets WorkspaceId 3 even on a posted filter that
        // named another workspace.
        if(workspaceId.HasValue)
        {
            settings.WorkspaceId = workspaceId.Value;
        }
        return await Core.Networks.GetLinkedItemsAsync(id, type, itemId, settings);
    }

    [HttpPost("{id}/edges/set")]
    [LogException("set edge presentation on network canvas")]
    public async Task<NetworkEdgeSetModel> SetEdge(int id, [FromBody] NetworkEdgeSetModel edge)
    {
        return await Core.Networks.SetEdgeAsync(id, edge);
    }
}
