/*
 * Serves achievement data to callers in two ways. Most writes, approvals, reviews, notes and
 * status settings are handed straight to the shared Utility helpers, and indicator changes also
 * refresh overdue notifications and suggestions for the parent achievement. The rest of the file
 * builds the view models itself: a flat list, an offline-sync list, a graph, a people grid, an
 * X-matrix and a nested tree. Each view starts from a security-filtered query on Utility.Security,
 * reads extra rows from Db, reshapes the result and times the work for Log.TraceApi. The async
 * view methods only wrap the synchronous builders in Task.FromResult, so the work runs on the
 * caller's thread.
 */
#region

using Attain.Contract.Dtos;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Contract.Sync;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Services;
using Attain.Module.Sources.Contract.Services;
using Attain.Storage.Entities;
using Attain.Storage.Logging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics;

#endregion

namespace Attain.Core.Services;

/// <summary>
/// Exported under both IAchievementsService and ICoreService with scoped lifetime, so each
/// dependency scope gets its own instance.
/// </summary>
[ServiceFilter]
[ServiceExport(typeof(IAchievementsService), typeof(ICoreService), DependencyScope.Scoped)]
public class AchievementsService : CoreService, IAchievementsService
{
    #region Constructors

    /// <summary>
    /// Used only to read the artifact links of an achievement.
    /// </summary>
    private readonly IAchArtifactLinkService _achArtifactLinkService;
    public AchievementsService(CoreDependencies coreDependencies, IAchArtifactLinkService achArtifactLinkService)
        : base(coreDependencies)
    {
        _achArtifactLinkService = achArtifactLinkService;
    }
    #endregion

    #region GET

    [LogBefore("get the default achievement")]
    public async Task<AchModel> GetDefaultAsync()
    {
        // Like most members below, this adds nothing beyond the logging attribute and hands the
        // call to the shared achievement utility.
        return await Utility.Achievements.GetDefaultAsync();
    }

    [LogBefore("get achievement #{id}")]
    public async Task<AchModel> GetAsync(int id)
    {
        return await Utility.Achievements.GetAsync(id);
    }

    [LogBefore("get artifact links of achievement #{achId}")]
    public async Task<AchArtifactsResultModel> GetAchArtifactsAsync(int achId)
    {
        // Artifact links come from the injected link service rather than from Utility.
        return await _achArtifactLinkService.GetAchArtifactsAsync(achId);
    }
    #endregion

    #region POST

    [LogBefore("create achievement '{model.Title}'")]
    public async Task<AchModel> CreateAsync(AchModel model)
    {
        return await Utility.Achievements.CreateAsync(model);
    }

    [LogBefore("create matrix achievement '{ach.Title}'")]
    public async Task<MatrixItemModel> CreateMatrixAchByTitleAsync(AchModel ach)
    {
        return await Utility.Achievements.CreateMatrixAchByTitleAsync(ach);
    }
    #endregion

    #region PUT

    [LogBefore("update achievement #{model.Id}")]
    public async Task<AchModel> UpdateAsync(AchModel model)
    {
        return await Utility.Achievements.UpdateAsync(model);
    }

    [LogBefore("agree to changes of achievement #{id}")]
    public async Task<AchItemModel> AgreeToAchChangesAsync(int id, string note)
    {
        return await Utility.Achievements.AgreeToAchChangesAsync(id, note);
    }

    [LogBefore("approve changes of achievement #{achId} with status '{changes.Approve}'")]
    public async Task<AchItemModel> ApproveChangesAsync(int achId, ApprovalModel changes)
    {
        return await Utility.Achievements.ApproveChangesAsync(achId, changes);
    }

    [LogBefore("get approval data of achievement #{achId}, only pending: {showOnlyPending}")]
    public async Task<IList<PendingAgreementItemModel>> GetApprovalDataAsync(int achId, bool showOnlyPending = false)
    {
        return await Utility.Achievements.GetApprovalDataAsync(achId, showOnlyPending);
    }

    [LogBefore("get activity of achievement #{achId}")]
    public async Task<List<CoreItemActivityModel>> GetActivityAsync(int achId)
    {
        return await Utility.Achievements.GetActivityAsync(achId);
    }

    [LogBefore("set confirmation of achievement #{id} to '{confirmed}'")]
    public async Task<bool> ConfirmAsync(int id, bool confirmed)
    {
        return await Utility.Achievements.ConfirmAsync(id, confirmed);
    }

    [LogBefore("update review status of achievement #{achId} to status #{rStatusId}")]
    public async Task<StaItemModel> UpdateReviewStatusAsync(int achId, int? rStatusId)
    {
        return await Utility.Achievements.UpdateReviewStatusAsync(achId, rStatusId);
    }

    [LogBefore("set owner effort for achievement #{effort.AchievementId} and individual #{effort.IndividualId}")]
    public async Task<bool> SetOwnerEffortAsync(OwnerEffortModel effort)
    {
        return await Utility.Achievements.SetOwnerEffortAsync(effort);
    }

    [LogBefore("set owner incentive for achievement #{incentive.AchievementId} and individual #{incentive.IndividualId}")]
    public async Task<bool> SetOwnerIncentiveAsync(OwnerIncentiveModel incentive)
    {
        return await Utility.Achievements.SetOwnerIncentiveAsync(incentive);
    }

    [LogBefore("apply review value of field '{fieldInternalRef}' to achievement #{achId}")]
    public async Task<ReviewItemModel[]> ApplyReviewValueAsync(int achId, string fieldInternalRef)
    {
        return await Utility.Review.ApplyReviewValueToAchievementAsync(achId, fieldInternalRef);
    }

    [LogBefore("save review values for achievement #{id}")]
    public async Task<ReviewItemModel[]> SaveReviewValuesAsync(int id, ReviewItemModel[] review)
    {
        return await Utility.Review.SaveValuesForAchievementAsync(id, review);
    }

    [LogBefore("create indicator '{indicator.Title}' for achievement #{parentAchId}")]
    public async Task<IndicatorItemModel> CreateIndicatorAsync(int parentAchId, IndicatorModel indicator)
    {
        // The indicator is saved first so that the overdue-notification refresh and the suggestion
        // generation below both see it. Neither of those two calls is awaited.
        var created = await Utility.Indicators.CreateItemAsync(parentAchId, indicator);
        Utility.Notifications.UpdateAchIndicatorsOverdueNotificationByAchievement(parentAchId);
        Utility.Achievements.GenerateSuggestionsForAch(parentAchId);

        return created;
    }

    [LogBefore("update indicator #{indicator.Id} of achievement #{indicator.AchId}")]
    public async Task<IndicatorItemModel> UpdateIndicatorAsync(IndicatorModel indicator)
    {
        var updated = await Utility.Indicators.UpdateItemAsync(indicator);
        // The achievement id comes from the incoming model, not from the updated result.
        Utility.Notifications.UpdateAchIndicatorsOverdueNotificationByAchievement(indicator.AchId);
        Utility.Achievements.GenerateSuggestionsForAch(indicator.AchId);
        return updated;
    }

    [LogBefore("upload image '{attachment.Title}' for achievement #{achId}")]
    public async Task<AttachmentModel> UploadImageAsync(int achId, AttachmentModel attachment)
    {
        return await Utility.Attachments.CreateImageForAchievementAsync(achId, attachment);
    }

    #endregion

    #region Fetch

    [LogBefore("fetch achievements with parameters take='{take}' skip='{skip}'")]
    public async Task<PageableListModel<CacheAchModel>> FetchAchievementsAsync(FilterSyncModel filter, int skip = 0, int take = int.MaxValue)
    {
        // Task.FromResult only wraps the finished result; the query and mapping run synchronously
        // before the task is returned.
        return await Task.FromResult(FetchAchievements(filter, skip, take));
    }

    /// <summary>
    /// Builds the list used for offline sync. filter.Achievements maps each achievement id the
    /// client already holds to its last sync time, and every mapped item receives that time so it
    /// can work out its change type.
    /// </summary>
    public PageableListModel<CacheAchModel> FetchAchievements(FilterSyncModel filter, int skip = 0, int take = int.MaxValue)
    {
        Log.Info($"Requested fetching achievements list - skip: {skip}, take: {take}.");

        var watch = new Stopwatch();
        watch.Start();

        var acc = AccountContext.Current;
        // The account counts as top manager when no CORIndToInd row names its individual as a
        // child, that is, nobody sits above it.
        var isTopManager = Db.Set<CORIndToInd>().Where(x => x.ChildId == acc.IndividualId).Count() == 0;

        // The query reports its total through the out parameter, and that total is returned as
        // both Count and CountAll.
        var achievements = Utility.Security.AchListQuery(out var count, filter, skip, take).ToList();

        // Ids the client has never synced get null. For example, with filter.Achievements = {5:
        // t}, syncTime(5) is t and syncTime(6) is null.
        Func<int, DateTime?> syncTime = id =>
        {
            if (!filter.Achievements.ContainsKey(id))
            {
                return null;
            }
            return filter.Achievements[id];
        };

        var result = achievements.Select(a => a.ToCacheAchModel(Db, acc, syncTime(a.Id), isTopManager, acc.IsAdmin)).ToList();

        // Only items that changed since the client's sync, have a pending agreement, and whose
        // status and item type both require an agreement note get the extra processing.
        foreach (var item in result.Where(x => x.ChangeType != OfflineChangeType.None && x.Agreement.Pending && x.Status.ReqAgreeNote && x.ItemType.ReqAgreeNote))
        {
            Utility.Achievements.ProcessPendingAgreementWithNote(item);
        }

        var model = new PageableListModel<CacheAchModel>();

        model.Items = result;
        model.Count = count;
        model.CountAll = count;

        watch.Stop();
        Log.TraceApi(GetType().Name, Utils.GetMethodName(), watch.Elapsed);

        return model;
    }

    [LogBefore("get achievements for the graphical layout at level '{level}'")]
    public async Task<GraphicalModel> GetAchievementsGraphicalAsync(FilterModel filter, int? level = null)
    {
        return await Task.FromResult(GetAchGraphicalData(filter, level));
    }

    /// <summary>
    /// Builds the node-and-edge graph. Node ids carry a prefix so ids from different tables cannot
    /// collide: individual 7 becomes "100_7", achievement 7 becomes "1000_7", and the organisation
    /// gets "10_". Each node may have only one primary parent, held in that parent's adjacencies.
    /// Any further relation becomes an entry in secondaryEdges. An optional organisation root is
    /// prepended at the end.
    /// </summary>
    public GraphicalModel GetAchGraphicalData(FilterModel filter, int? level = null)
    {
        Log.Info($"Requested graphical data for achievements, level={level}.");

        var watch = new Stopwatch();
        watch.Start();

        var model = new GraphicalModel();

        var data = Utility.Security.AchGraphicalQuery(level, filter).ToList();

        // OrderBy is a stable sort, so the second ordering sorts by DirectParentId (null first)
        // and keeps the Type-descending order only among rows that share a parent.
        data = data.OrderByDescending(x => x.Type).OrderBy(x => x.DirectParentId).ToList();

        // Rows without access keep their node id, but show "(Restricted access)" as the name and
        // carry 0 as data.id.
        model.nodes = data.Select(x => new GraphicalNodeModel
        {
            id = x.Type == "ind" ? $"100_{x.Id}" : $"1000_{x.Id}",
            type = x.Type,
            itemId = x.Id,
            name = x.Secured ? x.Title : "(Restricted access)",
            contextual = !x.Filtered,
            restricted = !x.Secured,
            data = new GraphicalNodeDataModel
            {
                id = x.Secured ? x.Id : 0,
                type = x.Type == "ind" ? "nodeind" : null,
                contextual = !x.Filtered,
                restricted = !x.Secured,
                color = x.StatusColor
            },
            adjacencies = new List<string>().ToArray(),
        }).Distinct().ToArray();

        // claimedAchIds is shared by both loops below. The first parent to list an achievement
        // claims it as a primary adjacency, and every later parent gets a two-element secondary
        // edge instead. Example: if achievement 3 is under both 1 and 2, node 1000_1 lists 1000_3
        // and the pair [1000_2, 1000_3] goes to secondaryEdges.
        var claimedAchIds = new HashSet<string>();
        var secondaryEdges = new List<string[]>();

        foreach (var item in model.nodes.Where(x => x.type == "ach"))
        {
            var adj = data.Where(x => x.DirectParentId == item.itemId && x.Type == "ach")
                          .Select(x => $"1000_{x.Id}")
                          .Distinct()
                          .ToList();

            // HashSet.Add returns false for ids that are already claimed, so this filter both
            // claims and selects. ToList runs it exactly once, which the Except below depends on.
            var primaryAdj = adj.Where(id => claimedAchIds.Add(id)).ToList();

            foreach (var dupe in adj.Except(primaryAdj))
            {
                secondaryEdges.Add(new[] { item.id, dupe });
            }
            // Union also drops any duplicates against adjacencies the node already has.
            item.adjacencies = item.adjacencies.Union(primaryAdj).ToArray();
        }

        // Individuals go through the same first-claim rule among themselves, using a separate set.
        var claimedIndIds = new HashSet<string>();

        foreach (var item in model.nodes.Where(x => x.type == "ind"))
        {
            var indAdj = data.Where(x => x.DirectParentId == item.itemId && x.Type == "ind")
                             .Select(x => $"100_{x.Id}")
                             .Distinct()
                             .ToList();

            var primaryIndAdj = indAdj.Where(id => claimedIndIds.Add(id)).ToList();

            foreach (var dupe in indAdj.Except(primaryIndAdj))
            {
                secondaryEdges.Add(new[] { item.id, dupe });
            }

            // An individual's own achievements are linked by OwnerId, not by DirectParentId.
            var achAdj = data.Where(x => x.OwnerId == item.itemId && x.Type == "ach")
                             .Select(x => $"1000_{x.Id}")
                             .Distinct()
                             .ToList();

            // This step only reads claimedAchIds and never adds to it. An achievement that no
            // other achievement has claimed can therefore become a primary adjacency of more than
            // one owner row.
            var primaryAchAdj = achAdj.Where(id => !claimedAchIds.Contains(id));
            foreach (var dupe in achAdj.Where(id => claimedAchIds.Contains(id)))
            {
                secondaryEdges.Add(new[] { item.id, dupe });
            }

            item.adjacencies = item.adjacencies.Union(primaryIndAdj).Union(primaryAchAdj).ToArray();
        }

        // For the achievements now in the graph, individuals linked with role 3 are added as nodes
        // if missing and joined to the achievement by an individual-to-achievement secondary edge.
        // Link rows repeated for the same achievement and individual are collapsed to one.
        var graphicalAchIds = model.nodes.Where(x => x.type == "ach").Select(x => x.itemId).ToList();
        if (graphicalAchIds.Count > 0)
        {
            var indsForGraphicalAchs = Db.Set<CORAchToInd>()
                .Include(x => x.Ind).ThenInclude(i => i.Status)
                .Where(x => graphicalAchIds.Contains(x.AchId) && x.RoleId == 3)
                .ToList()
                .GroupBy(x => new { x.AchId, x.IndId })
                .Select(g => g.First())
                .ToList();

            // Calling Add inside the Where below adds each individual at most once, even when it
            // is linked to several achievements. It also skips individuals that are already nodes.
            var existingIndNodeIds = new HashSet<int>(
                model.nodes.Where(x => x.type == "ind").Select(x => x.itemId));

            var newIndNodes = indsForGraphicalAchs
                .Where(x => existingIndNodeIds.Add(x.IndId))
                .Select(x => new GraphicalNodeModel
                {
                    id = $"100_{x.IndId}",
                    type = "ind",
                    itemId = x.IndId,
                    name = !string.IsNullOrEmpty(x.Ind?.PreferredName) ? x.Ind.PreferredName : $"{x.Ind?.FirstName} {x.Ind?.LastName}",
                    contextual = false,
                    data = new GraphicalNodeDataModel
                    {
                        id = x.IndId,
                        type = "nodeind",
                        color = x.Ind?.Status?.Color
                    },
                    adjacencies = Array.Empty<string>()
                })
                .ToArray();

            if (newIndNodes.Length > 0)
            {
                model.nodes = model.nodes.Concat(newIndNodes).ToArray();
            }

            // Records the individual-to-achievement pairs that already exist as primary
            // adjacencies, so that no secondary edge repeats them.
            var existingIndAchEdges = new HashSet<(string, string)>(
                model.nodes.Where(x => x.type == "ind")
                    .SelectMany(x => (x.adjacencies ?? Array.Empty<string>())
                        .Where(id => id.StartsWith("1000_"))
                        .Select(id => (x.id, id))));

            // Seeded from the secondary edges collected so far. Tuples compare by value, so Add
            // rejects a pair that is already present.
            var existingEdgesSetSingle = new HashSet<(string, string)>(
                secondaryEdges.Select(edge => (edge[0], edge[1])));

            foreach (var ind in indsForGraphicalAchs)
            {
                var achNodeId = $"1000_{ind.AchId}";
                var indNodeId = $"100_{ind.IndId}";
                var indAchKey = (indNodeId, achNodeId);
                if (!existingIndAchEdges.Contains(indAchKey)
                    && existingEdgesSetSingle.Add(indAchKey))
                {
                    secondaryEdges.Add(new[] { indAchKey.Item1, indAchKey.Item2 });
                }
            }
        }

        // Role 7 and role 8 links add three-element edges in the achievement-to-individual
        // direction, with the link type id as the third element.
        var achNodeIds = model.nodes.Where(x => x.type == "ach").Select(x => x.itemId).ToList();
        if (achNodeIds.Count > 0)
        {
            var achIndLinks = Db.Set<CORAchToInd>()
                .Include(x => x.Ind).ThenInclude(i => i.Status)
                .Where(x => achNodeIds.Contains(x.AchId) && (x.RoleId == 7 || x.RoleId == 8))
                .ToList()
                .Select(x => new { x.AchId, x.IndId, x.LinkTypeId, IndTitle = !string.IsNullOrEmpty(x.Ind?.PreferredName) ? x.Ind.PreferredName : $"{x.Ind?.FirstName} {x.Ind?.LastName}", StatusColor = x.Ind?.Status?.Color })
                .ToList();

            if (achIndLinks.Count > 0)
            {
                var existingIndNodeIds = new HashSet<int>(
                    model.nodes.Where(x => x.type == "ind").Select(x => x.itemId));

                // Missing individuals are grouped by id, so one node is created per person even
                // when several links point to them.
                var newIndNodes = achIndLinks
                    .Where(x => !existingIndNodeIds.Contains(x.IndId))
                    .GroupBy(x => x.IndId)
                    .Select(g => g.First())
                    .Select(x => new GraphicalNodeModel
                    {
                        id = $"100_{x.IndId}",
                        type = "ind",
                        itemId = x.IndId,
                        name = x.IndTitle,
                        contextual = false,
                        data = new GraphicalNodeDataModel
                        {
                            id = x.IndId,
                            type = "nodeind",
                            color = x.StatusColor
                        },
                        adjacencies = Array.Empty<string>()
                    })
                    .ToArray();

                if (newIndNodes.Length > 0)
                {
                    model.nodes = model.nodes.Concat(newIndNodes).ToArray();
                }

                secondaryEdges.AddRange(achIndLinks.Select(x =>
                    new[] { $"1000_{x.AchId}", $"100_{x.IndId}", x.LinkTypeId.ToString() }));
            }
        }

        // Peer-access edges need at least two individuals in the graph.
        var indNodeIdsInGraph = model.nodes
            .Where(x => x.type == "ind")
            .Select(x => x.itemId)
            .ToHashSet();

        if (indNodeIdsInGraph.Count > 1)
        {
            var indPeerDupes = Db.Set<CORIndToIndAccess>()
                .Where(x => indNodeIdsInGraph.Contains(x.Ind1Id) && indNodeIdsInGraph.Contains(x.Ind2Id))
                .Select(x => new { x.Ind1Id, x.Ind2Id })
                .ToList()
                .GroupBy(x => new { Low = Math.Min(x.Ind1Id, x.Ind2Id), High = Math.Max(x.Ind1Id, x.Ind2Id) })
                .Select(g => (g.Key.Low, g.Key.High))
                .ToList();

            secondaryEdges.AddRange(indPeerDupes.Select(p =>
                new[] { $"100_{p.Low}", $"100_{p.High}", "peer" }));
        }

        // The model carries null, not an empty array, when there are no secondary edges.
        model.secondaryEdges = secondaryEdges.Count > 0 ? secondaryEdges.ToArray() : null;

        // Only the first COROrg row is used. Without one, the graph has no root node.
        var org = Db.Set<COROrg>().FirstOrDefault();
        if (org is not null)
        {
            // Only primary adjacencies count as references here. Every node that no other node
            // lists becomes a child of the organisation, including nodes reached only through
            // secondary edges. Example: if node A lists B and nothing lists A, the organisation
            // node gets A but not B.
            var referencedByNonOrg = new HashSet<string>(
                model.nodes.Where(x => x.type != "org").SelectMany(x => x.adjacencies ?? Array.Empty<string>()));

            var uplinkIds = model.nodes
                .Where(x => x.type != "org" && !referencedByNonOrg.Contains(x.id))
                .Select(x => x.id)
                .ToArray();

            var orgNode = new GraphicalNodeModel
            {
                id = $"10_{org.Id}",
                type = "org",
                itemId = org.Id,
                name = string.Empty,
                contextual = false,
                data = new GraphicalNodeDataModel { type = "nodeorg" },
                adjacencies = uplinkIds
            };

            // The organisation node is placed first in the node array.
            model.nodes = new List<GraphicalNodeModel> { orgNode }.Concat(model.nodes).ToArray();
        }

        watch.Stop();
        Log.TraceApi(GetType().Name, Utils.GetMethodName(), watch.Elapsed);

        return model;
    }

    [LogBefore("get achievements for the grid layout under parent #{parentId} with parameters take='{take}' skip='{skip}'")]
    public async Task<GridModel> GetAchievementsGridAsync(FilterModel filter, int parentId = 0, int skip = 0, int take = int.MaxValue, int? level = null)
    {
        return await Task.FromResult(GetAchGridData(filter, parentId, skip, take, level));
    }

    /// <summary>
    /// Builds the people grid: one row per individual, each carrying the achievements that person
    /// owns as a primary individual. A parentId above 0 loads that branch; otherwise the root query
    /// is paged by skip and take.
    /// </summary>
    public GridModel GetAchGridData(FilterModel filter, int parentId, int skip = 0, int take = int.MaxValue, int? level = null)
    {
        Log.Info($"Requested grid data for achievements, parentId={parentId}, level={level}.");

        var watch = new Stopwatch();
        watch.Start();

        var count = 0;

        var individuals = parentId > 0
            ? Utility.Security.IndNestedBranchQuery(parentId, level, filter).ToList()
            : Utility.Security.IndNestedRootsQuery(out count, filter, skip: skip, take: take).ToList();

        // Level 1 keeps only the direct children of parentId.
        if (level == 1)
        {
            individuals = individuals.Where(x => x.DirectParentId == parentId).ToList();
        }

        var models = individuals.Select(x =>
        {
            // Orange replaces the status color only when the status is open and the account is
            // explicitly inactive. A null AccountActive keeps the normal color.
            var statusColor = !x.StatusOpen || x.AccountActive != false ? x.StatusColor : "orange";
            
            return new GridIndividualModel
            {
                Id = x.Id,
                Title = x.Title,
                Level = x.Level,
                ParentId = x.DirectParentId ?? 0,
                Status = new StaItemModel { Id = x.StatusId, Color = statusColor, Title = string.Empty, Active = x.StatusOpen },
                StatusColor = statusColor,
                ItemType = new TypItemModel(),
                Type = "ind",
                Unsecured = !x.Secured,
                Visibility = x.Filtered ? VisibilityType.Restricted : VisibilityType.Visible,
                CountOfChildId = x.HasAnyFilteredChildren != false ? 1 : 0,
                HasChildren = x.HasAnyFilteredChildren != false ? 1 : 0,
                Expanded = parentId > 0 && (level == null || level >= 999),
            };

        }).ToList();

        // The caller's filter is changed here, so the achievement query returns only achievements
        // owned by the individuals in this grid.
        filter.Owners = models.Select(x => new IndBasicModel { Id = x.Id }).ToList();

        // The achievement query is not paged, and its total count is discarded.
        var achs = Utility.Security.AchListQuery(out _, filter, 0, int.MaxValue).Select(x => x.ToItemModelLight(Db)).ToList();
        
        // Each achievement is added to the row of every one of its primary individuals, so the
        // same instance can appear under several rows.
        foreach (var ach in achs)
        {
            if (ach.PrimaryInds != null && ach.PrimaryInds.Any())
            {
                foreach (var ownerId in ach.PrimaryInds)
                {
                    foreach (var ownerInGrid in models.Where(x => x.Id == ownerId.Id))
                    {
                        if (ownerInGrid.Achievements == null)
                        {
                            ownerInGrid.Achievements = new List<CoreItemModel>();
                        }
                        ownerInGrid.Achievements.Add(ach);
                    }
                }
            }
        }

        // Levels are linked from the top down: items at level n+1 are attached to level-n items
        // with a matching ParentId. The loop stops at the first level with no items, so anything
        // below a gap in levels is never attached.
        var lvl = 1;
        var hasChildren = true;

        while (hasChildren)
        {
            var itemsInThisLevel = models.Where(x => x.Level == lvl);
            var itemsInNextLevel = models.Where(x => x.Level == lvl + 1);

            if (itemsInNextLevel.Count() > 0)
            {
                foreach (var itm in itemsInThisLevel)
                {
                    itm.Children.AddRange(itemsInNextLevel.Where(x => x.ParentId == itm.Id));
                }
            }
            else
            {
                hasChildren = false;
            }

            lvl++;
        }

        var model = new GridModel();

        // Only level-1 items directly under parentId are returned. Deeper items reach the caller
        // only through Children.
        model.Items = models.Where(x => x.Level == 1 && x.ParentId == parentId).ToList();

        watch.Stop();
        Log.TraceApi(GetType().Name, Utils.GetMethodName(), watch.Elapsed);

        return model;
    }

    [LogBefore("get a list of achievements with parameters take='{take}' skip='{skip}'")]
    public async Task<PageableListModel<AchItemModel>> GetAchievementsListAsync(FilterModel filter, int skip = 0, int take = int.MaxValue)
    {
        return await Task.FromResult(GetAchievements(filter, skip, take));
    }

    /// <summary>
    /// Builds the flat achievement list. The top-manager check uses the same CORIndToInd rule as
    /// the other views.
    /// </summary>
    public PageableListModel<AchItemModel> GetAchievements(FilterModel filter, int skip = 0, int take = int.MaxValue)
    {
        Log.Info($"Requested achievements list - skip: {skip}, take: {take}.");

        var watch = new Stopwatch();
        watch.Start();

        var acc = AccountContext.Current;
        var isAdmin = acc.IsAdmin;
        // The count query starts on a pool thread. Reading .Result further down blocks until it
        // has finished.
        var topManagerCheckTask = Task.Run(() =>
            Db.Set<CORIndToInd>().Where(x => x.ChildId == acc.IndividualId).Count() == 0);

        var achievements = Utility.Security.AchListQuery(out var count, filter, skip, take).ToList();

        var isTopManager = topManagerCheckTask.Result;
        // Only achievements with more than one owner need the extra owner lookup. All others are
        // simply absent from the dictionary.
        var multiOwnerAchIds = achievements.Where(a => a.OwnerCount > 1).Select(a => a.Id).ToList();

        var additionalOwnersById = new Dictionary<int, List<IndWithInfoModel>>();
        if (multiOwnerAchIds.Count > 0)
        {
            // Records each multi-owner achievement's main owner so it can be left out of the
            // additional owners.
            var ownerIdByAch = achievements
                .Where(a => a.OwnerCount > 1)
                .ToDictionary(a => a.Id, a => a.OwnerId);

            // Example: achievement 12 has owner 4 and primary links to 4, 6 and 9, so its entry
            // holds individuals 6 and 9. Color follows the grid's orange rule, using the first
            // account of the individual.
            additionalOwnersById = Db.Set<CORAchToInd>()
                .Include(x => x.Ind).ThenInclude(i => i.Status)
                .Include(x => x.Ind).ThenInclude(i => i.Accounts)
                .Where(x => multiOwnerAchIds.Contains(x.AchId) && x.Role.Primary)
                .ToList()
                .GroupBy(x => x.AchId)
                .ToDictionary(g => g.Key, g => g
                    .Where(x => x.IndId != ownerIdByAch.GetValueOrDefault(g.Key))
                    .Select(x => new IndWithInfoModel
                    {
                        Id = x.Ind.Id,
                        Title = x.Ind.FirstName + " " + x.Ind.LastName,
                        Color = !x.Ind.Status.Open || x.Ind.Accounts.FirstOrDefault()?.Active != false ? x.Ind.Status.Color : "orange",
                        LastName = x.Ind.LastName,
                        Active = x.Ind.Status.Open
                    })
                    .ToList());
        }

        var result = achievements.Select(a => a.ToItemModel(Db, acc, isTopManager, isAdmin, additionalOwnersById)).ToList();

        // Unlike the sync list, there is no change-type condition here. Every pending item whose
        // status and type both require a note is processed.
        foreach (var item in result.Where(x => x.Agreement.Pending && x.Status.ReqAgreeNote && x.ItemType.ReqAgreeNote))
        {
            Utility.Achievements.ProcessPendingAgreementWithNote(item);
        }

        var model = new PageableListModel<AchItemModel>();

        model.Items = result;
        model.Count = count;
        model.CountAll = count;

        watch.Stop();
        Log.TraceApi(GetType().Name, Utils.GetMethodName(), watch.Elapsed);

        return model;
    }

    [LogBefore("get achievements for the matrix layout at level '{level}'")]
    public async Task<MatrixModel> GetAchievementsMatrixAsync(FilterModel filter, int? level = null)
    {
        // Without a level, the matrix is built for level 3.
        return await Task.FromResult(GetAchMatrixData(filter, level ?? 3));
    }

    /// <summary>
    /// Builds the X-matrix. Up to three achievement levels counting down from level fill the top,
    /// left and bottom bands, with ids "up", "lt" and "dn". A fourth band "rt" holds the
    /// descriptions of top-level rows. Example: level 3 gives up=3, lt=2, dn=1 and rt with Level 4;
    /// level 1 gives up=1 and rt with Level 2.
    /// </summary>
    public MatrixModel GetAchMatrixData(FilterModel filter, int level)
    {
        Log.Info($"Requested X-matrix data for achievements, level={level}.");

        var watch = new Stopwatch();
        watch.Start();

        var model = new MatrixModel();

        model.Levels = new List<MatrixLevelModel>();

        var upDnList = new List<string> { "up", "lt", "dn" };

        var counter = 0;

        // The lower bound of level - 2 (and never below 1) allows at most three passes, so counter
        // never goes past the three entries of upDnList.
        for (var i = level; i >= Math.Max(level - 2, 1); i--)
        {
            model.Levels.Add(new MatrixLevelModel
            {
                Id = upDnList[counter++],
                Level = i,
                ClickActive = true,
                Title = ""
            });
        }

        model.Levels.Add(new MatrixLevelModel
        {
            Id = "rt",
            Level = model.Levels.Count + 1,
            ClickActive = true,
            Title = ""
        });

        var data = Utility.Security.AchMatrixQuery(level, filter).ToList();

        // Collects (individual, achievement id) pairs for the top level as a side effect of the
        // Select below. ToList runs that Select, and it does so before duplicates are removed.
        var indsOfThisLevel = new List<KeyValuePair<IndWithColorModel, int>>();

        // This runs from level - 2 upward, even when that value is 0 or negative, and the checks
        // below clear the bands that do not apply.
        for (var i = level - 2; i <= level; i++)
        {
            var items = data.Where(x => x.Level == i)
                            .Select(x =>
                            {
                                // Primary individuals are read from Db once for each row.
                                var primaryInds = x.ListAchItemDtoPrimaryInfoInds(Db);

                                if (x.Level == level)
                                {
                                    indsOfThisLevel.AddRange(primaryInds.Select(ind => new KeyValuePair<IndWithColorModel, int>(ind, x.Id)));
                                }

                                return new MatrixItemModel
                                {
                                    Id = x.Id,
                                    Title = x.Secured ? x.Title : "(Restricted access)",
                                    StatusText = x.StatusTitle,
                                    StatusColor = x.StatusColor,
                                    Type = "ach",
                                    Contextual = !x.Filtered,
                                    Restricted = !x.Secured,
                                    Links = i > level - 2 ? data.Where(y => y.Level == i && y.Id == x.Id && y.DirectParentId != null).Select(y => y.DirectParentId.Value).Distinct().ToList() : new List<int>(),
                                    LinksEx = i > level - 2 ? data.Where(y => y.Level == i && y.Id == x.Id && y.DirectParentId != null).Select(y => new KeyValuePair<int, string>(y.DirectParentId.Value, E2M.LinkTypeIdToCharacter(y.LinkTypeId.Value))).Distinct().ToDictionary(kvp => kvp.Key, kvp => kvp.Value) : new Dictionary<int, string>(),
                                    PrimaryInds = primaryInds
                                };
                            })
                            .GroupBy(x => x.Id)
                            .Select(x => x.First())
                            .ToList();

            if (i == level)
            {
                // Top and left bands are returned in reverse order; the bottom band keeps query
                // order.
                model.LvlTop = items.Reverse<MatrixItemModel>().ToList();
            }
            if (i == level - 1)
            {
                model.LvlLeft = items.Reverse<MatrixItemModel>().ToList();
            }
            if (i == level - 2)
            {
                model.LvlBottom = items;
            }
            // With level 2 or less there is no bottom band, and with level 1 there is no left band
            // either. Both are forced empty.
            if (level <= 2)
            {
                model.LvlBottom = new List<MatrixItemModel>();
            }
            if (level == 1)
            {
                model.LvlLeft = new List<MatrixItemModel>();
            }
        }

        // An individual appears once for each distinct combination of id, title and color, with
        // the distinct ids of all top-level achievements they own.
        var indGroups = indsOfThisLevel
            .GroupBy(x => new { x.Key.Id, x.Key.Title, x.Key.Color })
            .Select(x => new { x.Key.Id, x.Key.Title, x.Key.Color, AchIds = x.Select(y => y.Value).Distinct().ToList() })
            .ToList();

        // Top-level rows are grouped by Description. Each group becomes one "del" item whose Id is
        // the first row's achievement and whose Links are all top-level achievements sharing that
        // text. Example: rows 5 and 8 with the same description give one item with Id 5 and Links
        // [5, 8].
        model.LvlRight = data.Where(x => x.Level == level)
                             .Select(x => new MatrixItemModel
                             {
                                 Id = x.Id,
                                 Title = x.Description,
                                 Type = "del",
                                 Links = data.Where(y => y.Level == level && y.Description == x.Description).Select(y => y.Id).Distinct().ToList()
                             })
                             .GroupBy(x => x.Title)
                             .Select(x => x.First())
                             .ToList();

        model.Individuals = indGroups.Select(x => new MatrixItemModel
                                     {
                                         Id = x.Id,
                                         Title = x.Title,
                                         Type = "ind",
                                         StatusColor = x.Color,
                                         Links = x.AchIds,
                                     })
                                     .ToList();

        // Right-band items and individuals mark every link with the same HTML entity instead of a
        // link-type character.
        foreach (var item in model.LvlRight)
        {
            item.LinksEx = item.Links.Select(x => new KeyValuePair<int, string>(x, "&#9679;")).ToDictionary(y => y.Key, y => y.Value);
        }

        foreach (var item in model.Individuals)
        {
            item.LinksEx = item.Links.Select(x => new KeyValuePair<int, string>(x, "&#9679;")).ToDictionary(y => y.Key, y => y.Value);
        }

        watch.Stop();
        Log.TraceApi(GetType().Name, Utils.GetMethodName(), watch.Elapsed);

        return model;
    }

    [LogBefore("get achievements for the nested layout under parent #{parentId} with parameters take='{take}' skip='{skip}'")]
    public async Task<NestedModel> GetAchievementsNestedAsync(FilterModel filter, int parentId = 0, int skip = 0, int take = int.MaxValue, int? level = null)
    {
        return await Task.FromResult(GetAchNestedData(filter, parentId, skip, take, level));
    }

    /// <summary>
    /// Builds the nested achievement tree. Each item gets its range points, agreement state and
    /// notification count, then the tree is assembled by level as in the grid. Unlike the grid, the
    /// root count is returned.
    /// </summary>
    public NestedModel GetAchNestedData(FilterModel filter, int parentId, int skip = 0, int take = int.MaxValue, int? level = null)
    {
        Log.Info($"Requested nested data for achievements, parentId={parentId}, level={level}.");

        var watch = new Stopwatch();
        watch.Start();

        var acc = AccountContext.Current;
        var isTopManager = Db.Set<CORIndToInd>().Where(x => x.ChildId == acc.IndividualId).Count() == 0;

        var isAdmin = acc.IsAdmin;

        // Only root requests look at the account's nested layout mode. The "nested*l1-items" mode
        // is passed on to the root query.
        var alwaysOnlyParents = parentId == 0
            && Utility.Individuals.GetNestedLayoutMode(acc.Id).InternalId == "nested*l1-items";

        var count = 0;

        var achievements = parentId > 0
            ? Utility.Security.AchNestedBranchQuery(parentId, level, filter).ToList()
            : Utility.Security.AchNestedRootsQuery(out count, filter, skip, take, true, alwaysOnlyParents).ToList();

        // Level 1 keeps only the direct children of parentId.
        if (level == 1)
        {
            achievements = achievements.Where(x => x.DirectParentId == parentId).ToList();
        }

        // The results are turned into a list once, so the agreement processing and the
        // tree-building loop below both work on these same item objects.
        var models = achievements.Select(x =>
        {
            var item = new CoreItemNestedModel
            {
                Id = x.Id,
                Title = x.Title,
                Level = x.Level,
                ParentId = x.DirectParentId ?? 0,

                EndDate = x.EndDate,
                Status = new StaItemModel { Id = x.StatusId, Color = x.StatusColor, Title = x.StatusTitle, Active = x.StatusOpen, ReqAgreeNote = x.StatusReqApproveNote },
                ItemType = new TypItemModel { Id = x.TypeId, Title = x.TypeTitle, ReqAgreeNote = x.TypeReqApproveNote },
                StatusColor = x.StatusColor,
                Type = "ach",
                AchType = "out",
                Complete = x.Complete,
                Priority = x.Priority,
                Confirm = x.Confirm,
                Unsecured = !x.Secured,
                Visibility = x.Filtered ? VisibilityType.Restricted : VisibilityType.Visible,
                CountOfChildId = x.HasAnyFilteredChildren != false ? 1 : 0,
                HasChildren = x.HasAnyFilteredChildren != false ? 1 : 0,
                PrimaryInds = x.ListAchItemDtoPrimaryInfoInds(Db),
                Expanded = parentId > 0 && (level == null || level >= 999),
                SuggestionCount = x.SuggestionCount,
                ReviewStatus = new StaItemModel { Id = x.ReviewStatusId ?? 0, Color = x.ReviewStatusColor, Title = x.ReviewStatusTitle, Active = x.ReviewStatusOpen ?? false },
                DirectParentsCount = x.LinkedAboveCount,
            };

            // These three steps must run in this order: the agreement needs the range points, and
            // the notification count needs the agreement.
            item.RangePoints = x.GetRangePointsFromDto(Db, acc.IndividualId, item.PrimaryInds.Select(y => y.Id).ToArray());
            item.Agreement = x.GetAchItemModelAgreementFromDto(item.RangePoints, isTopManager, isAdmin);
            item.NotificationCount = x.GetAchItemModelNotificationsCount(item.Agreement, acc);

            return item;

        }).ToList();

        // The same agreement-note rule as the flat list, applied before the tree is built.
        foreach (var item in models.Where(x => x.Agreement.Pending && x.Status.ReqAgreeNote && x.ItemType.ReqAgreeNote))
        {
            Utility.Achievements.ProcessPendingAgreementWithNote(item);
        }

        var lvl = 1;
        var hasChildren = true;
        while (hasChildren)
        {
            var itemsInThisLevel = models.Where(x => x.Level == lvl);
            var itemsInNextLevel = models.Where(x => x.Level == lvl + 1);

            if (itemsInNextLevel.Count() > 0)
            {
                foreach (var itm in itemsInThisLevel)
                {
                    itm.Children.AddRange(itemsInNextLevel.Where(x => x.ParentId == itm.Id));
                }
            }
            else
            {
                hasChildren = false;
            }

            lvl++;
        }

        var model = new NestedModel();

        // Only level-1 items under parentId are returned, and the count is filled in only by the
        // root query. For branch requests it stays 0.
        model.Items = models.Where(x => x.Level == 1 && x.ParentId == parentId).ToList();
        model.Count = count;
        model.CountAll = count;

        watch.Stop();
        Log.TraceApi(Utils.GetClassName(), Utils.GetMethodName(), watch.Elapsed);

        return model;
    }
    #endregion

    #region Notes

    [LogBefore("get achievement notes of ach #{achId}")]
    public async Task<IList<NoteItemModel>> GetAchNotesAsync(int achId)
    {
        // Notes are fetched by the achievement utility without any shaping here.
        return await Utility.Achievements.GetAchNotesAsync(achId);
    }
    #endregion

    #region Statuses, Item Types

    [LogBefore("set status #{id} to enabled '{enabled}'")]
    public async Task SetStatusEnabledAsync(int id, bool enabled)
    {
        // Changes to status and item-type flags are handed straight to the achievement utility.
        await Utility.Achievements.SetStatusEnabledAsync(id, enabled);
    }

    [LogBefore("set status #{id} to default '{@default}'")]
    public async Task SetStatusDefaultAsync(int id, bool @default)
    {
        await Utility.Achievements.SetStatusDefaultAsync(id, @default);
    }

    [LogBefore("set item type #{id} to enabled '{enabled}'")]
    public async Task SetItemTypeEnabledAsync(int id, bool enabled)
    {
        await Utility.Achievements.SetItemTypeEnabledAsync(id, enabled);
    }

    [LogBefore("set item type #{id} to default '{@default}'")]
    public async Task SetItemTypeDefaultAsync(int id, bool @default)
    {
        await Utility.Achievements.SetItemTypeDefaultAsync(id, @default);
    }
    #endregion

    #region Permissions

    [LogBefore("determine whether user can create an achievement")]
    public bool CanCreate()
    {
        // Synchronous, unlike the other members. The permission decision is made entirely by the
        // achievement utility.
        return Utility.Achievements.CanCreate();
    }
    #endregion
}
