/*
 * Manages network canvases: active canvas rows holding nodes, where each node points at an
 * achievement, individual or organisation, together with the edges between them. Edges are never
 * stored as links. DeriveEdgesAsync recomputes them from the link tables between items placed on
 * the canvas, and AchNetworkEdge rows keep only per-link presentation (stubbed flag, points,
 * style), keyed by link kind and link id. LoadAsync, GetEdgesAsync and RemoveNodesAsync call
 * PruneOrphanEdgesAsync after deriving, which deletes presentation rows whose link is no longer
 * derived. Each public method opens its own context and passes it to the helpers. Per-canvas calls
 * go through GetNetworkAsync, which treats inactive canvases as missing.
 */
using Attain.Contract;
using Attain.Contract.Dtos;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility;

/// <summary>
/// The class declares neither the context factory nor Utility.Security, so both come from the
/// UtilityService base, which is built from the injected dependencies.
/// </summary>
[ServiceExport(typeof(INetworksUtilityService), typeof(IUtilityService))]
public class NetworksUtilityService(CoreDependencies coreDependencies)
    : UtilityService(coreDependencies), INetworksUtilityService
{
    /// <summary>
    /// Title shown for a node whose item the requesting account can't see, or which no longer exists.
    /// </summary>
    private const string RestrictedTitle = "(Restricted access)";

    #region CRUD

    /// <summary>
    /// A null, zero or negative workspaceId resolves to null and lists every active canvas in all
    /// workspaces. The production workspace id also resolves to null, so passing it lists all
    /// canvases, not only the untagged ones. Node counts come from a per-canvas subquery, and the
    /// newest-modified canvases come first.
    /// </summary>
    public async Task<IList<NetworkItemModel>> GetListAsync(int? workspaceId = null)
    {
        await using var context = _asyncDbFactory.CreateDbContext();

        var wsId = await ResolveWorkspaceIdAsync(context, workspaceId);

        var items = await context.Set<AchNetwork>().AsNoTracking()
            .Where(x => x.Active)
            .Where(x => wsId == null || x.WorkspaceId == wsId)
            .Select(x => new
            {
                Network = x,
                NodeCount = context.Set<AchNetworkNode>().AsNoTracking().Count(n => n.NetworkId == x.Id)
            })
            .OrderByDescending(x => x.Network.ModifiedAt)
            .ToListAsync();

        return [.. items.Select(x => x.Network.ToItemModel(x.NodeCount))];
    }

    /// <summary>
    /// Finds active canvases that hold a node for this achievement, in any workspace, ordered by
    /// title. Each count covers all nodes of that canvas, not only the matching node.
    /// </summary>
    public async Task<IList<NetworkItemModel>> GetForAchievementAsync(int achId)
    {
        await using var context = _asyncDbFactory.CreateDbContext();

        var items = await context.Set<AchNetwork>().AsNoTracking()
            .Where(x => x.Active)
            .Where(x => context.Set<AchNetworkNode>().Any(n => n.NetworkId == x.Id && n.AchId == achId))
            .Select(x => new
            {
                Network = x,
                NodeCount = context.Set<AchNetworkNode>().AsNoTracking().Count(n => n.NetworkId == x.Id)
            })
            .OrderBy(x => x.Network.Title)
            .ToListAsync();

        return [.. items.Select(x => x.Network.ToItemModel(x.NodeCount))];
    }

    /// <summary>
    /// LoadAsync prunes orphan presentation rows, so this read can also delete rows.
    /// </summary>
    public async Task<NetworkModel> GetAsync(int id)
    {
        await using var context = _asyncDbFactory.CreateDbContext();

        var network = await GetNetworkAsync(context, id);

        return await LoadAsync(context, network);
    }

    [LogBefore("create network canvas '{model.Title}'")]
    public async Task<NetworkModel> CreateAsync(NetworkModel model)
    {
        // A title that is null or only whitespace is rejected before any database work.
        if (string.IsNullOrWhiteSpace(model.Title))
            throw new AttainException("A canvas needs a title.");

        await using var context = _asyncDbFactory.CreateDbContext();

        var network = new AchNetwork
        {
            Title = model.Title.Trim(),
            Description = model.Description?.Trim(),
            WorkspaceId = await ResolveWorkspaceIdAsync(context, model.WorkspaceId),
            Active = true,
            Settings = model.Settings,
            Viewport = model.Viewport
        };

        context.Set<AchNetwork>().Add(network);
        // Saved first so network.Id is assigned before any node refers to it.
        await context.SaveChangesAsync();

        if (model.Nodes?.Count > 0)
        {
            // Only item ids and positions are copied, so any Style on the incoming nodes is
            // dropped. Duplicates and nodes without a positive id are filtered by
            // AddNodesInternalAsync.
            var nodes = model.Nodes.Select(n => new NetworkNodeAddModel
            {
                AchId = n.AchId,
                IndId = n.IndId,
                OrgId = n.OrgId,
                X = n.X,
                Y = n.Y
            }).ToList();

            await AddNodesInternalAsync(context, network, nodes);
        }

        return await LoadAsync(context, network);
    }

    [LogBefore("update network canvas #{model.Id}")]
    public async Task<NetworkModel> UpdateAsync(NetworkModel model)
    {
        if (string.IsNullOrWhiteSpace(model.Title))
            throw new AttainException("A canvas needs a title.");

        await using var context = _asyncDbFactory.CreateDbContext();

        // GetNetworkAsync returns a tracked entity. WorkspaceId and Active are never changed by an
        // update.
        var network = await GetNetworkAsync(context, model.Id);
        network.Title = model.Title.Trim();
        network.Description = model.Description?.Trim();
        network.Settings = model.Settings;
        network.Viewport = model.Viewport;

        context.Set<AchNetwork>().Update(network);

        try
        {
            await context.SaveChangesAsync();
        }
        catch (DbUpdateConcurrencyException ex)
        {
            // On a concurrency conflict, each entry's original values are reset to the current
            // database values, so the retry overwrites the concurrent change with these edits. A
            // row that has since vanished surfaces as "not found".
            foreach (var entry in ex.Entries)
            {
                var databaseValues = await entry.GetDatabaseValuesAsync();
                if (databaseValues == null)
                    throw new AttainException($"Canvas #{model.Id} not found.");

                entry.OriginalValues.SetValues(databaseValues);
            }

            // The retry is not guarded, so a second conflict propagates to the caller.
            await context.SaveChangesAsync();
        }

        return await LoadAsync(context, network);
    }

    [LogBefore("delete network canvas #{id}")]
    public async Task<bool> DeleteAsync(int id)
    {
        await using var context = _asyncDbFactory.CreateDbContext();

        // A soft delete: nodes and presentation rows stay, but the canvas drops out of lists and
        // out of every GetNetworkAsync lookup. Deleting it again throws "not found".
        var network = await GetNetworkAsync(context, id);
        network.Active = false;
        context.Set<AchNetwork>().Update(network);
        await context.SaveChangesAsync();

        return true;
    }

    #endregion

    #region Nodes

    [LogBefore("add nodes to network canvas #{networkId}")]
    public async Task<NetworkNodesAddedModel> AddNodesAsync(int networkId, IList<NetworkNodeAddModel> items)
    {
        await using var context = _asyncDbFactory.CreateDbContext();

        var network = await GetNetworkAsync(context, networkId);
        // If every item is skipped as a duplicate or has no positive id, an empty result is
        // returned with Nodes and Edges left at their defaults.
        var added = await AddNodesInternalAsync(context, network, items);

        var result = new NetworkNodesAddedModel();

        if (added.Count == 0)
            return result;

        // derive edges (the same way the network does), then keep only those touching
        // the new nodes
        var nodes = await context.Set<AchNetworkNode>().AsNoTracking()
            .Where(n => n.NetworkId == network.Id)
            .ToListAsync();

        // Presentation is read untracked here and is not pruned, because this call only reports
        // edges.
        var presentation = await context.Set<AchNetworkEdge>().AsNoTracking()
            .Where(s => s.NetworkId == network.Id)
            .ToListAsync();

        // Uses the same derivation as LoadAsync, so the returned edges match what a full reload
        // would show.
        var edges = await DeriveEdgesAsync(context, nodes, presentation);

        var addedIds = added.Select(n => n.Id).ToHashSet();

        result.Nodes = [.. added.Select(n => ToNodeModel(context, n))];
        // An edge is kept if either end is new. An edge between two nodes that were already there
        // is left out, since the client already has it.
        result.Edges = [.. edges.Where(e => addedIds.Contains(e.FromNodeId) || addedIds.Contains(e.ToNodeId))];

        return result;
    }

    public async Task<bool> MoveNodesAsync(int networkId, IList<NetworkNodeMoveModel> moves)
    {
        // A null or empty list counts as success without opening a context.
        if (moves == null || moves.Count == 0)
            return true;

        await using var context = _asyncDbFactory.CreateDbContext();

        var network = await GetNetworkAsync(context, networkId);
        // Ids that belong to another canvas or do not exist simply match nothing and are ignored,
        // and the method still returns true.
        var ids = moves.Select(m => m.Id).ToList();

        // only actual moves are written — nodes whose position is unchanged are skipped
        foreach (var node in await context.Set<AchNetworkNode>()
                                     .Where(n => n.NetworkId == network.Id && ids.Contains(n.Id))
                                     .ToListAsync())
        {
            // If the same node id appears more than once, only the first move for it is applied.
            var move = moves.First(m => m.Id == node.Id);

            // Example: stored X 10.00005 and requested X 10 differ by 0.00005, which is below
            // 0.0001, so the node is not written if Y also matches.
            if (Math.Abs(node.X - move.X) < 0.0001 && Math.Abs(node.Y - move.Y) < 0.0001)
                continue;

            node.X = move.X;
            node.Y = move.Y;

            context.Set<AchNetworkNode>().Update(node);
        }

        // Called even when no node changed. It then has nothing to write.
        await context.SaveChangesAsync();

        return true;
    }

    [LogBefore("update node #{node.Id} of network canvas #{networkId}")]
    public async Task<NetworkNodeModel> UpdateNodeAsync(int networkId, NetworkNodeModel node)
    {
        await using var context = _asyncDbFactory.CreateDbContext();

        var network = await GetNetworkAsync(context, networkId);

        // The node must belong to this canvas. Its item ids are never changed here; only style and
        // position are.
        var entity = await context.Set<AchNetworkNode>()
            .FirstOrDefaultAsync(n => n.NetworkId == network.Id && n.Id == node.Id)
            ?? throw new AttainException($"Node #{node.Id} not found on canvas #{networkId}.");

        entity.Style = node.Style;
        entity.X = node.X;
        entity.Y = node.Y;

        context.Set<AchNetworkNode>().Update(entity);
        await context.SaveChangesAsync();

        return ToNodeModel(context, entity);
    }

    [LogBefore("remove nodes from network canvas #{networkId}")]
    public async Task<bool> RemoveNodesAsync(int networkId, IList<int> nodeIds)
    {
        // A null or empty list returns true without touching the database.
        if (nodeIds == null || nodeIds.Count == 0)
            return true;

        await using var context = _asyncDbFactory.CreateDbContext();

        var network = await GetNetworkAsync(context, networkId);

        // Ids not on this canvas are filtered out by the NetworkId condition.
        var nodes = await context.Set<AchNetworkNode>()
            .Where(n => n.NetworkId == network.Id && nodeIds.Contains(n.Id))
            .ToListAsync();

        // Nodes are deleted before re-deriving, so links that touched them drop out of the derived
        // set.
        context.Set<AchNetworkNode>().RemoveRange(nodes);
        await context.SaveChangesAsync();

        // prune presentation rows for links that no longer exist — same derivation as
        // GetEdgesAsync, recomputed against the nodes that remain
        var remaining = await context.Set<AchNetworkNode>().AsNoTracking()
            .Where(n => n.NetworkId == network.Id)
            .ToListAsync();

        // Tracked, so PruneOrphanEdgesAsync can delete these rows through the same context.
        var presentation = await context.Set<AchNetworkEdge>()
            .Where(s => s.NetworkId == network.Id)
            .ToListAsync();

        var edges = await DeriveEdgesAsync(context, remaining, presentation);

        // Presentation rows for links that touched a removed node are no longer derived, so they
        // are deleted here.
        await PruneOrphanEdgesAsync(context, presentation, edges);

        return true;
    }

    #endregion

    #region Edges

    public async Task<IList<NetworkEdgeModel>> GetEdgesAsync(int networkId)
    {
        await using var context = _asyncDbFactory.CreateDbContext();

        var network = await GetNetworkAsync(context, networkId);

        var nodes = await context.Set<AchNetworkNode>().AsNoTracking()
            .Where(n => n.NetworkId == network.Id)
            .ToListAsync();

        // Tracked, because pruning removes entities from this same context.
        var presentation = await context.Set<AchNetworkEdge>()
            .Where(s => s.NetworkId == network.Id)
            .ToListAsync();

        var edges = await DeriveEdgesAsync(context, nodes, presentation);

        await PruneOrphanEdgesAsync(context, presentation, edges);

        return edges;
    }

    [LogBefore("set edge {edge.LinkKind}/{edge.LinkId} on network canvas #{networkId}: stubbed {edge.Stubbed}")]
    public async Task<NetworkEdgeSetModel> SetEdgeAsync(int networkId, NetworkEdgeSetModel edge)
    {
        // The enum's default value and non-positive link ids are rejected before the canvas is
        // even loaded.
        if (edge.LinkKind == default || edge.LinkId <= 0)
            throw new AttainException("A link kind and link id are required.");

        await using var context = _asyncDbFactory.CreateDbContext();

        var network = await GetNetworkAsync(context, networkId);
        // Presentation rows store the link kind as an int, so lookups compare against this cast
        // value.
        var kind = (int)edge.LinkKind;

        // An empty or whitespace-only points array is stored as null, so it counts toward a clear.
        var points = NormalizeJsonArray(edge.Points);
        var style = string.IsNullOrWhiteSpace(edge.Style) ? null : edge.Style.Trim();

        // the presentation that will actually persist — a clear (not stubbed, no points, no style) isn't stored
        var result = new NetworkEdgeSetModel
        {
            NetworkId = network.Id,
            LinkKind = edge.LinkKind,
            LinkId = edge.LinkId,
            Stubbed = edge.Stubbed,
            Points = points,
            Style = style
        };

        var existing = await context.Set<AchNetworkEdge>()
            .FirstOrDefaultAsync(s => s.NetworkId == network.Id && s.LinkKind == kind && s.LinkId == edge.LinkId);

        // A cleared presentation is represented by having no row. An existing row is deleted, and
        // no new row is ever created for a clear.
        if (result.IsDefault)
        {
            if (existing != null)
            {
                context.Set<AchNetworkEdge>().Remove(existing);
                await context.SaveChangesAsync();
            }

            return result;
        }

        // The link is not checked against the canvas here. A row for a link that is not derived on
        // this canvas is removed by the next prune in LoadAsync or GetEdgesAsync.
        if (existing == null)
        {
            existing = new AchNetworkEdge
            {
                NetworkId = network.Id,
                LinkKind = kind,
                LinkId = edge.LinkId
            };

            context.Set<AchNetworkEdge>().Add(existing);
        }

        // Works the same for a new row and a tracked existing row: the single save either inserts
        // or updates.
        existing.Stubbed = result.Stubbed;
        existing.Points = result.Points;
        existing.Style = result.Style;

        await context.SaveChangesAsync();

        return result;
    }

    /// <summary>
    /// Example: " [ ] " trims to "[ ]", which compares as "[]" once spaces are dropped, so it
    /// returns null. " [1,2] " comes back as "[1,2]". Only spaces are ignored in the comparison, so
    /// "[\n]" is kept.
    /// </summary>
    private static string NormalizeJsonArray(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return null;

        var trimmed = json.Trim();

        return trimmed.Replace(" ", "") == "[]" ? null : trimmed;
    }

    /// <summary>
    /// Lists items linked to one item through the link tables, whether or not they are on this
    /// canvas. The canvas is used for its existence check and, for achievements, its workspace.
    /// </summary>
    public async Task<NetworkLinkedItemsModel> GetLinkedItemsAsync(int networkId, string type, int itemId, FilterModel filter)
    {
        await using var context = _asyncDbFactory.CreateDbContext();

        var network = await GetNetworkAsync(context, networkId);

        // The type is compared case-insensitively. A null type becomes empty and is then rejected
        // as unknown.
        var kind = (type ?? string.Empty).ToLowerInvariant();

        if (kind != "ach" && kind != "ind" && kind != "org")
            throw new AttainException($"Unknown item type '{type}'.");

        var result = new NetworkLinkedItemsModel();

        // --- achievements

        if (kind == "ach")
        {
            // Links are followed in both directions, and Union removes an achievement that is
            // reachable both ways.
            var achIds = context.Set<CORAchToAch>().Where(l => l.ChildId == itemId).Select(l => l.ParentId)
                .Union(context.Set<CORAchToAch>().Where(l => l.ParentId == itemId).Select(l => l.ChildId));

            var achQuery = context.Set<CORAch>().AsNoTracking()
                .Where(a => achIds.Contains(a.Id) && a.WorkspaceId == network.WorkspaceId);

            // The total counts every linked achievement, including restricted ones. Only the first
            // 100 by title are then checked and listed.
            result.AchievementsTotal = await achQuery.CountAsync();

            // restricted ones are only counted, without any detail
            foreach (var item in await achQuery.Include(a => a.Status).OrderBy(a => a.Title).Take(100).ToListAsync())
            {
                // A restricted achievement adds to the restricted count and to nothing else.
                if (!Utility.Security.GetSecuritySettings(item.Id, "ach").CanViewAchievement)
                {
                    result.AchievementsRestricted++;
                    continue;
                }

                result.Achievements.Add(new NetworkLinkedItemModel { Id = item.Id, Type = "ach", Title = item.Title, Color = item.Status?.Color });
            }
        }
        else
        {
            // Null means no id restriction. An empty array means nothing is linked, and the
            // achievement block is skipped.
            int[] linkedIds = null;

            // Both lists are capped at 5000 distinct achievement ids.
            if (kind == "ind")
                linkedIds = await context.Set<CORAchToInd>().Where(l => l.IndId == itemId).Select(l => l.AchId).Distinct()
                    .Take(5000).ToArrayAsync();
            else
            {
                // with a single organisation every achievement is linked to it — no id list is built;
                // the achievements block below then returns the unfiltered, paged set.
                if (await context.Set<COROrg>().CountAsync() > 1)
                    linkedIds = await context.Set<CORAchToOrg>().Where(l => l.OrgId == itemId).Select(l => l.AchId).Distinct()
                        .Take(5000).ToArrayAsync();
            }

            // Example: an individual with no achievement links gives an empty array, so
            // Achievements and AchievementsTotal stay at their defaults.
            if (linkedIds == null || linkedIds.Length > 0)
            {
                // the filter, with the linked achievement ids applied
                var achFilter = filter ?? new FilterModel();
                // The ids are set on the passed filter object itself when one is given.
                achFilter.LinkedAchievementsIds = linkedIds;

                var achItems = Utility.Security.AchListQuery(out var achTotal, achFilter, 0, 100, true, false);

                result.AchievementsTotal = achTotal;

                // The list replaces the default collection, and the total comes from the query's
                // out value rather than from the list length.
                result.Achievements = [.. achItems.Select(r => new NetworkLinkedItemModel { Id = r.Id, Type = "ach", Title = r.Title, Color = r.StatusColor })];
            }
        }

        // --- individuals

        IQueryable<int> indIds = kind switch
        {
            "ach" => context.Set<CORAchToInd>().Where(l => l.AchId == itemId).Select(l => l.IndId),
            "ind" => context.Set<CORIndToInd>().Where(l => l.ChildId == itemId).Select(l => l.ParentId)
                .Union(context.Set<CORIndToInd>().Where(l => l.ParentId == itemId).Select(l => l.ChildId)),
            _ => context.Set<CORIndToOrg>().Where(l => l.OrgId == itemId).Select(l => l.IndId)
        };

        var indQuery = context.Set<CORInd>().AsNoTracking().Include(i => i.Status)
            .Where(i => indIds.Contains(i.Id));

        // Only organisations filter by active status and cap the list at 100, with the total taken
        // before the cap. For the other kinds every linked individual is returned.
        if (kind == "org")
        {
            // an org node shows only its active members, counted before paging
            indQuery = indQuery.Where(i => i.Status != null && i.Status.Active);
            result.IndividualsTotal = await indQuery.CountAsync();

            indQuery = indQuery.OrderBy(i => i.LastName).ThenBy(i => i.FirstName).Take(100);
        }
        else
            indQuery = indQuery.OrderBy(i => i.LastName).ThenBy(i => i.FirstName);

        var inds = await indQuery.ToListAsync();

        result.Individuals = [.. inds.Select(i => new NetworkLinkedItemModel { Id = i.Id, Type = "ind", Title = i.ToIndTitle(), Color = i.Status?.Color })];

        // Without a cap, the number of returned individuals is the total.
        if (kind != "org")
            result.IndividualsTotal = result.Individuals.Count;

        // --- organisations

        IQueryable<int> orgIds = kind switch
        {
            "ach" => context.Set<CORAchToOrg>().Where(l => l.AchId == itemId).Select(l => l.OrgId),
            "ind" => context.Set<CORIndToOrg>().Where(l => l.IndId == itemId).Select(l => l.OrgId),
            _ => context.Set<COROrg>().Where(o => false).Select(o => o.Id)
        };

        var orgs = await context.Set<COROrg>().AsNoTracking().Include(o => o.Status)
            .Where(o => orgIds.Contains(o.Id))
            .OrderBy(o => o.Title)
            .ToListAsync();

        result.Organizations = [.. orgs.Select(o => new NetworkLinkedItemModel { Id = o.Id, Type = "org", Title = o.Title, Color = o.Status?.Color })];

        return result;
    }

    #endregion

    #region Helpers

    private static async Task<int?> ResolveWorkspaceIdAsync(AttainDbContext context, int? workspaceId)
    {
        // Example: null, 0 or -3 all return null without a query.
        if (workspaceId == null || workspaceId <= 0)
            return null;

        var ws = await context.Set<CORWorkspace>().AsNoTracking()
            .FirstOrDefaultAsync(w => w.Active && w.Id == workspaceId.Value)
            ?? throw new AttainException($"Workspace #{workspaceId} not found.");

        // networks of the production workspace are left untagged
        return ws.Production ? null : ws.Id;
    }

    /// <summary>
    /// Tracked, so callers can change the entity and save it. Inactive canvases are reported as not
    /// found.
    /// </summary>
    private static async Task<AchNetwork> GetNetworkAsync(AttainDbContext context, int id)
    {
        return await context.Set<AchNetwork>()
                   .FirstOrDefaultAsync(x => x.Id == id && x.Active)
               ?? throw new AttainException($"Canvas #{id} not found.");
    }

    private async Task<NetworkModel> LoadAsync(AttainDbContext context, AchNetwork network)
    {
        var nodes = await context.Set<AchNetworkNode>().AsNoTracking()
            .Where(n => n.NetworkId == network.Id)
            .ToListAsync();

        // Tracked, so pruned rows can be removed and saved through this context.
        var presentation = await context.Set<AchNetworkEdge>()
            .Where(s => s.NetworkId == network.Id)
            .ToListAsync();

        // every edge shown is derived from the links between the nodes; the stored rows only hold
        // presentation, so this canvas's rows for links no longer shown are pruned
        var edges = await DeriveEdgesAsync(context, nodes, presentation);

        await PruneOrphanEdgesAsync(context, presentation, edges);

        // The node count passed on is the total number of node rows, including nodes whose item is
        // restricted or missing.
        var model = network.ToModel(nodes.Count);
        model.Nodes = [.. nodes.Select(n => ToNodeModel(context, n))];
        model.Edges = edges;

        return model;
    }

    /// <summary>
    /// Adds each item that has at least one positive id, unless the canvas or this same batch
    /// already holds a node for any of those ids. Everything is saved once at the end so new ids
    /// are assigned. Only the added entities are returned.
    /// </summary>
    private async Task<List<AchNetworkNode>> AddNodesInternalAsync(AttainDbContext context, AchNetwork network, IList<NetworkNodeAddModel> items)
    {
        var added = new List<AchNetworkNode>();

        foreach (var item in items.Where(i =>
                     (i.AchId != null && i.AchId > 0) ||
                     (i.IndId != null && i.IndId > 0) ||
                     (i.OrgId != null && i.OrgId > 0)))
        {
            // a node already on this canvas for that item is left alone
            var exists = item.AchId > 0 && await context.Set<AchNetworkNode>().AnyAsync(n => n.NetworkId == network.Id && n.AchId == item.AchId);
            exists = exists || (item.IndId > 0 && await context.Set<AchNetworkNode>().AnyAsync(n => n.NetworkId == network.Id && n.IndId == item.IndId));
            exists = exists || (item.OrgId > 0 && await context.Set<AchNetworkNode>().AnyAsync(n => n.NetworkId == network.Id && n.OrgId == item.OrgId));
            // Catches duplicates within the batch. Example: two items with AchId 5 give one node,
            // because the second matches the first in added.
            exists = exists || added.Any(n => (item.AchId > 0 && n.AchId == item.AchId) || (item.IndId > 0 && n.IndId == item.IndId) || (item.OrgId > 0 && n.OrgId == item.OrgId));

            if (exists)
                continue;

            var node = new AchNetworkNode
            {
                NetworkId = network.Id,
                AchId = item.AchId > 0 ? item.AchId : null,
                IndId = item.IndId > 0 ? item.IndId : null,
                OrgId = item.OrgId > 0 ? item.OrgId : null,
                X = item.X,
                Y = item.Y
            };

            context.Set<AchNetworkNode>().Add(node);
            added.Add(node);
        }

        // Saving is skipped when nothing was added, so an all-duplicate call writes nothing.
        if (added.Count > 0)
            await context.SaveChangesAsync();

        return added;
    }

    /// <summary>
    /// Builds the item details for one node with a synchronous query per node. An achievement is
    /// checked before an individual, and an individual before an organisation, so the first
    /// non-null id decides the branch.
    /// </summary>
    private NetworkNodeModel ToNodeModel(AttainDbContext context, AchNetworkNode node)
    {
        var model = node.ToModel();

        if (node.AchId != null)
        {
            // A failed view check returns a placeholder before any achievement query runs, so no
            // details are loaded.
            if (!Utility.Security.GetSecuritySettings(node.AchId.Value, "ach").CanViewAchievement)
            {
                model.Restricted = true;
                model.Item = new AchItemModel { Id = node.AchId.Value, Title = RestrictedTitle, Type = "ach" };

                return model;
            }

            var ach = context.Set<CORAch>().AsNoTracking()
                .Include(a => a.Status).Include(a => a.ReviewStatus)
                .Include(a => a.ItemType).ThenInclude(t => t.Subject)
                .FirstOrDefault(a => a.Id == node.AchId.Value);

            // An achievement that no longer exists gets the same placeholder title and is flagged
            // as restricted.
            model.Item = ach?.ToItemModel(context, false) ?? new AchItemModel { Id = node.AchId.Value, Title = RestrictedTitle, Type = "ach" };
            model.Restricted = ach == null;
        }
        else if (node.IndId != null)
        {
            var ind = context.Set<CORInd>().AsNoTracking()
                .Include(i => i.Status)
                .Include(i => i.ItemType).ThenInclude(t => t.Subject)
                .Include(i => i.Accounts)
                .FirstOrDefault(i => i.Id == node.IndId.Value);

            // Individuals and organisations get no view check here. Only a missing row turns them
            // into a placeholder.
            model.Item = ind?.ToItemModelLight(context) ?? new IndItemModel { Id = node.IndId.Value, Title = RestrictedTitle, Type = "ind" };
            model.Restricted = ind == null;
        }
        else if (node.OrgId != null)
        {
            var org = context.Set<COROrg>().AsNoTracking()
                .Include(o => o.Status)
                .Include(o => o.ItemType)
                .FirstOrDefault(o => o.Id == node.OrgId.Value);

            model.Item = org?.ToModel() ?? new OrgItemModel { Id = node.OrgId.Value, Title = RestrictedTitle, Type = "org" };
            model.Restricted = org == null;
        }

        return model;
    }

    /// <summary>
    /// Drop the stored presentation rows that no longer correspond to anything shown on the canvas —
    /// every shown link is derived, so a row outside <paramref name="edges" /> is a leftover and would
    /// otherwise dangle forever.
    /// </summary>
    private static async Task PruneOrphanEdgesAsync(AttainDbContext context, List<AchNetworkEdge> presentation, IList<NetworkEdgeModel> edges)
    {
        // With no stored rows there is nothing to prune, and the edge set is not even hashed.
        if (presentation.Count == 0)
            return;

        // Example: a derived AchToInd link 42 keys as (kind value, 42). A stored row with that
        // pair survives, and any other row is an orphan.
        var live = edges.Select(e => (Kind: (int)e.LinkKind, e.LinkId)).ToHashSet();
        var orphans = presentation.Where(s => !live.Contains((s.LinkKind, s.LinkId))).ToList();

        if (orphans.Count == 0)
            return;

        context.Set<AchNetworkEdge>().RemoveRange(orphans);
        await context.SaveChangesAsync();

        // The caller's list is trimmed too, so it stays in line with the database after the save.
        orphans.ForEach(o => presentation.Remove(o));
    }

    /// <summary>
    /// Turns the links whose both ends are on the canvas into edges, then overlays the stored
    /// presentation matched by kind and link id. Edges run child to parent, individual to
    /// achievement, individual to organisation, and achievement to organisation.
    /// </summary>
    private static async Task<IList<NetworkEdgeModel>> DeriveEdgesAsync(AttainDbContext context, List<AchNetworkNode> nodes, List<AchNetworkEdge> presentation)
    {
        var edges = new List<NetworkEdgeModel>();

        if (nodes.Count == 0)
            return edges;

        // Each map goes from item id to node id. ToDictionary throws on a repeated item id, so
        // this relies on at most one node per item, which AddNodesInternalAsync enforces for its
        // own inserts.
        var achNodes = nodes.Where(n => n.AchId != null).ToDictionary(n => n.AchId.Value, n => n.Id);
        var indNodes = nodes.Where(n => n.IndId != null).ToDictionary(n => n.IndId.Value, n => n.Id);
        var orgNodes = nodes.Where(n => n.OrgId != null).ToDictionary(n => n.OrgId.Value, n => n.Id);

        var achIds = achNodes.Keys.ToList();
        var indIds = indNodes.Keys.ToList();
        var orgIds = orgNodes.Keys.ToList();

        // Keyed by the int kind and link id, which matches how Apply looks rows up.
        var presented = presentation.ToDictionary(s => (s.LinkKind, s.LinkId));
        // All link types and roles are loaded on every call, so titles can be resolved in memory.
        var linkTypes = await context.Set<REFLinkType>().AsNoTracking().ToDictionaryAsync(t => t.Id);

        // The linked title is preferred, then the plain title. A missing or unknown type gives
        // null.
        string Title1(int? linkTypeId) => linkTypeId != null && linkTypes.TryGetValue(linkTypeId.Value, out var lt) ? lt.LinkedTitle1 ?? lt.Title1 : null;
        string Title2(int? linkTypeId) => linkTypeId != null && linkTypes.TryGetValue(linkTypeId.Value, out var lt) ? lt.LinkedTitle2 ?? lt.Title2 : null;

        var roles = await context.Set<SECRole>().AsNoTracking().ToDictionaryAsync(r => r.Id);

        string RoleTitle(int? roleId) => roleId != null && roles.TryGetValue(roleId.Value, out var role) ? role.Title : null;

        // A link without a stored row keeps the model's default presentation.
        NetworkEdgeModel Apply(NetworkEdgeModel e)
        {
            if (presented.TryGetValue(((int)e.LinkKind, e.LinkId), out var s))
            {
                e.Stubbed = s.Stubbed;
                e.Points = s.Points;
                e.Style = s.Style;
            }

            return e;
        }

        // Links of the same kind need at least two nodes of that kind. Example: three achievement
        // nodes and one individual query achievement links and achievement-individual links, but
        // skip individual-individual links.
        if (achIds.Count > 1)
            edges.AddRange((await context.Set<CORAchToAch>().AsNoTracking()
                    .Where(x => achIds.Contains(x.ChildId) && achIds.Contains(x.ParentId))
                    .Select(x => new { x.Id, x.ChildId, x.ParentId, x.LinkTypeId })
                    .ToListAsync())
                .Select(x => Apply(new NetworkEdgeModel
                {
                    LinkKind = NetworkLinkKind.AchToAch,
                    LinkId = x.Id,
                    FromNodeId = achNodes[x.ChildId],
                    ToNodeId = achNodes[x.ParentId],
                    LinkTypeId = x.LinkTypeId,
                    Title1 = Title1(x.LinkTypeId),
                    Title2 = Title2(x.LinkTypeId)
                })));

        // For achievement-individual links, the role title takes precedence as the first title.
        if (achIds.Count > 0 && indIds.Count > 0)
            edges.AddRange((await context.Set<CORAchToInd>().AsNoTracking()
                    .Where(x => achIds.Contains(x.AchId) && indIds.Contains(x.IndId))
                    .Select(x => new { x.Id, x.AchId, x.IndId, x.LinkTypeId, x.RoleId })
                    .ToListAsync())
                .Select(x => Apply(new NetworkEdgeModel
                {
                    LinkKind = NetworkLinkKind.AchToInd,
                    LinkId = x.Id,
                    FromNodeId = indNodes[x.IndId],
                    ToNodeId = achNodes[x.AchId],
                    LinkTypeId = x.LinkTypeId,
                    RoleId = x.RoleId,
                    Title1 = RoleTitle(x.RoleId) ?? Title1(x.LinkTypeId),
                    Title2 = Title2(x.LinkTypeId)
                })));

        // For individual-individual links the order is reversed: the link-type title comes first
        // and the role title is only the fallback.
        if (indIds.Count > 1)
            edges.AddRange((await context.Set<CORIndToInd>().AsNoTracking()
                    .Where(x => indIds.Contains(x.ChildId) && indIds.Contains(x.ParentId))
                    .Select(x => new { x.Id, x.ChildId, x.ParentId, x.LinkTypeId, x.RoleId })
                    .ToListAsync())
                .Select(x => Apply(new NetworkEdgeModel
                {
                    LinkKind = NetworkLinkKind.IndToInd,
                    LinkId = x.Id,
                    FromNodeId = indNodes[x.ChildId],
                    ToNodeId = indNodes[x.ParentId],
                    LinkTypeId = x.LinkTypeId,
                    RoleId = x.RoleId,
                    Title1 = Title1(x.LinkTypeId) ?? RoleTitle(x.RoleId),
                    Title2 = Title2(x.LinkTypeId)
                })));

        // These links carry no link type, so the first title is the role and the second is fixed.
        if (indIds.Count > 0 && orgIds.Count > 0)
            edges.AddRange((await context.Set<CORIndToOrg>().AsNoTracking()
                    .Where(x => indIds.Contains(x.IndId) && orgIds.Contains(x.OrgId))
                    .Select(x => new { x.Id, x.IndId, x.OrgId, x.RoleId })
                    .ToListAsync())
                .Select(x => Apply(new NetworkEdgeModel
                {
                    LinkKind = NetworkLinkKind.IndToOrg,
                    LinkId = x.Id,
                    FromNodeId = indNodes[x.IndId],
                    ToNodeId = orgNodes[x.OrgId],
                    RoleId = x.RoleId,
                    Title1 = RoleTitle(x.RoleId),
                    Title2 = "Organization"
                })));

        // Both titles are fixed strings, because these links carry neither a type nor a role.
        if (achIds.Count > 0 && orgIds.Count > 0)
            edges.AddRange((await context
                    .Set<CORAchToOrg>()
                    .AsNoTracking()
                    .Where(x => achIds.Contains(x.AchId) && orgIds.Contains(x.OrgId))
                    .Select(x => new { x.Id, x.AchId, x.OrgId })
                    .ToListAsync())
                .Select(x => Apply(new NetworkEdgeModel
                {
                    LinkKind = NetworkLinkKind.AchToOrg,
                    LinkId = x.Id,
                    FromNodeId = achNodes[x.AchId],
                    ToNodeId = orgNodes[x.OrgId],
                    Title1 = "Intended for",
                    Title2 = "Organization"
                })));

        return edges;
    }
    #endregion
}
