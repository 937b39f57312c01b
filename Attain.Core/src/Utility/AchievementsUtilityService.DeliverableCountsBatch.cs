using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Contract.Models.Ai;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Core.Utility;

public partial class AchievementsUtilityService :
    UtilityService, IAchievementsUtilityService
{
#if false // another version (IHistoryService, NodesModel, CORAchToNode exist nowhere; NoteItemModel has none of these fields); the deliverables batch is built from AchievementsUtilityService.DeliverablesBatch.cs
    public async Task<ICollection<CoreItemHistoryModel>> GetAchHistory(int achId)
    {
        var history = await this.AttainService<IHistoryService>()
            .GetBy(achId, CoreItemObjectType.Achievement);

        return history;
    }
#endif

#if false // another version (IHistoryService, NodesModel, CORAchToNode exist nowhere; NoteItemModel has none of these fields); the deliverables batch is built from AchievementsUtilityService.DeliverablesBatch.cs
    public async Task<IEnumerable<NodesModel>> GetNodes(int achId, bool active = true)
    {
        var items = await Db.Set<CORAchToNode>().Where(x => x.AchievementId == achId)
            .Select(x => new NodesModel
            {
                Id = x.Node.Id,
                Name = x.Node.Name,
                Status = x.Node.Status
            })
            .ToListAsync();
        return items;
    }
#endif

#if false // another version (IHistoryService, NodesModel, CORAchToNode exist nowhere; NoteItemModel has none of these fields); the deliverables batch is built from AchievementsUtilityService.DeliverablesBatch.cs
    public async Task<IList<NoteItemModel>> GetNotes(int achId)
    {
        if (!AccountContext.Service.HasFeature(FeatureType.Notes))
        {
            Log.Warning($"Account doesn not have access to Notes feature in CoreItemService.GetAchNotes.");

            return new List<NoteItemModel>();
        }

        var noteType = (int)CoreItemObjectType.Achievement;
        var filteredNotes = await Db.Set<CORAchToNote>()
            .Where(x => x.AchId == achId)
            .Select(l => l.Note)
            .OrderByDescending(x => x.ModifiedAt)
            .ToListAsync();

        var l = filteredNotes.Select(x => new NoteItemModel()
        {
            CreatedAt = x.ModifiedAt,
            CreatedBy = x.CreatedBy,
            Id = x.Id,
            Note = x.Note,
            SecondId = x.SecondId,
            CIType = noteType,
            CIId = achId
        }).ToList();

        return l;
    }
#endif
    public async Task<IReadOnlyDictionary<int, int>> GetAchievementDeliverableCountsBatchAsync(int[] achIds)
    {
        var results = new Dictionary<int, int>();

        if (achIds == null || achIds.Length == 0)
            return results;

        var counts = await Db.Set<CORAchToAchDeliverable>()
            .AsNoTracking()
            .Where(l => achIds.Contains(l.AchId) && l.Deliverable != null)
            .GroupBy(l => l.AchId)
            .Select(g => new { AchId = g.Key, Count = g.Count() })
            .ToListAsync();

        foreach (var row in counts)
            results[row.AchId] = row.Count;

        return results;
    }

#if false // another version (IHistoryService, NodesModel, CORAchToNode exist nowhere; NoteItemModel has none of these fields); the deliverables batch is built from AchievementsUtilityService.DeliverablesBatch.cs
    public async Task<IReadOnlyDictionary<int, IList<AchDeliverableItemModel>>> GetAchDeliverables(
        int[] achIds,
        int skipPerAchievement,
        int takePerAchievement,
        int takeTargetsPerDeliverable
    )
    {
        var result =
            new Dictionary<int, IList<AchDeliverableItemModel>>();

        if (achIds == null ||
            achIds.Length == 0)
            return result;

        /*
         * 1) Load paged links (AchToAchDeliverable) + child deliverable, per achievement.
         */
        var grouped = await Db.Set<CORAchToAchDeliverable>()
            .AsNoTracking()
            .Include(l => l.Deliverable)
            .Where(l => achIds.Contains(l.AchId) && l.Deliverable != null)
            .GroupBy(l => l.AchId)
            .ToListAsync();

        var links = grouped.SelectMany(l => l.OrderBy(x => x.Level ?? 0)
                                             .ThenBy(x => x.SortOrder ?? 0)
                                             .Skip(skipPerAchievement)
                                             .Take(takePerAchievement));

        if (!links.Any())
            return result;

        var ordered = links.OrderBy(l => l.AchId)
                           .ThenBy(l => l.Level ?? 0)
                           .ThenBy(l => l.SortOrder ?? 0)
                           .ToList();

        /*
         * 3) Group by deliverable id for unique deliverables.
         */
        var deliverableGroups = ordered
            .Where(l => l.Deliverable != null)
            .GroupBy(l => l.Deliverable.Id)
            .Select(g => new { Deliverable = g.First().Deliverable, Links = g.ToList() })
            .ToList();

        /*
         * 5) Load targets per deliverable (many-to-many via CORTargetToAchDeliverable), paged per deliverable.
         */
        var deliverableEntityIds = deliverableGroups
            .Select(x => x.Deliverable.Id)
            .Distinct()
            .ToArray();

        var targetCounts =
            await GetTargetCounts(deliverableEntityIds);

        var targetsByDeliverableId = new Dictionary<int, (IList<AchTargetItemModel> Targets, int TotalTargets)>();

        foreach (var dg in deliverableGroups)
        {
            var delId = dg.Deliverable.Id;

            var pageMap =
                await CoreItemsHelper
                    .GetAchDeliverableTargetsAsync(
                        Db,
                        achIds: null,
                        deliverableEntityIds: new[] { delId },
                        skipPerAchievement: 0,
                        takePerAchievement: takeTargetsPerDeliverable,
                        includeAchData: false,
                        includeDeliverableData: false
                    );

            if (pageMap.TryGetValue(delId, out var overview))
            {
                targetsByDeliverableId[delId] = overview;
            }
            else
            {
                targetsByDeliverableId[delId] =
                    (new List<AchTargetItemModel>(), 0);
            }
        }

        /*
         * 6) Build final structure: for each achievement, return a page slice
         *    of deliverable DTOs and aggregated counts.
         */
        foreach (var grp in ordered.GroupBy(l => l.AchId))
        {
            var list = new List<AchDeliverableItemModel>();

            foreach (var dg in deliverableGroups)
            {
                if (!dg.Links.Any(l => l.AchId == grp.Key))
                    continue;

                var d = dg.Deliverable!;
                var delId = d.Id;
                var (targets, totalTargets) =
                    targetsByDeliverableId
                        .TryGetValue(delId,
                            out var t) ?
                            t :
                            (new List<AchTargetItemModel>(), 0);

                targetCounts.TryGetValue(delId, out var totalContentTargets);

                #region Build Targets summary
                var targetConditions = new List<(
                    int SortOrder,
                    int Level,
                    string Summary,
                    int Targets,
                    ConjunctionType OperatorType,
                    DateTime?[] Data)>();

                foreach (var _target in targets)
                {
                    targetConditions.Add((
                        SortOrder: _target.SortOrder ?? 0,
                        Level: _target.Level ?? 0,
                        Summary: _target.Summary,
                        Targets: totalContentTargets,
                        OperatorType: _target.Conjunction,
                        Data: _target.Data));
                }


                #endregion

                list.Add(new AchDeliverableItemModel
                {
                    Level = grp.First(l => l.DeliverableId == dg.Deliverable.Id).Level ?? 0,
                    DelSortOrder = dg.Deliverable.SortOrder ?? 0,
                    DelName = dg.Deliverable.Name,
                    DelTip = dg.Deliverable.Tip,
                    DelCode = dg.Deliverable.Code,
                    DelIsActive = dg.Deliverable.IsActive == true,
                    DelConjunctionType =
                        (dg.Deliverable.ConjunctionType == ConjunctionType.And) ?
                        "And" : "Or",
                    TargetConditions = targetConditions,
                    TotalTargets = (totalContentTargets % takeTargetsPerDeliverable == 0) ? totalContentTargets / takeTargetsPerDeliverable : (totalContentTargets / takeTargetsPerDeliverable) + 1
                });

            }

            result[grp.Key] = list;
        }

        return result;
    }

    private async Task<IReadOnlyDictionary<int, int>> GetTargetCounts(IReadOnlyCollection<int> deliverableEntityIds)
    {
        var map = new Dictionary<int, int>();

        if (deliverableEntityIds?.Count == 0)
            return map;

        var counts = await Db.Set<CORTargetToAchDeliverable>()
            .AsNoTracking()
            .Where(ld => deliverableEntityIds.Contains(ld.AchDeliverableId) && ld.Target != null)
            .GroupBy(ld => ld.AchDeliverableId)
            .Select(g => new { Key = g.Key, Count = g.Count() })
            .ToListAsync();

        foreach (var c in counts)
            map[c.Key] = c.Count;

        return map;
    }
#endif
}
