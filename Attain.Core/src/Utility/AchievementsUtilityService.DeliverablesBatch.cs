/*
 * Builds one page of linked deliverables for each requested achievement and attaches each
 * deliverable's first targets. Links are ordered by link time, then by deliverable id. The query
 * fetches skip plus take links per achievement, and the skip is applied in memory per group, so
 * both steps must keep the same order. Targets for the distinct deliverable ids of all pages come
 * from GetDeliverableTargetsBatchAsync in one call, so a deliverable shared by several
 * achievements is loaded once.
 */
namespace Attain.Core.Utility
{
    using Attain.Contract.Dtos;
    using Attain.Contract.Enums;
    using Attain.Contract.Models.Ai;
    using Attain.Core.Contract;
    using Attain.Core.Contract.Configuration;
    using Attain.Core.Contract.Utility;
    using Attain.Storage;
    using Attain.Storage.Contract;
    using Attain.Storage.Entities;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.Extensions.DependencyInjection;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
    {
        /// <summary>
        /// The result is keyed by achievement id. Ids that are not found, or whose page is empty,
        /// get no key. For example, skip 10 and take 10 fetch up to 20 links per achievement and
        /// keep links 11 to 20.
        /// </summary>
        public async Task<IReadOnlyDictionary<int, IList<AchDeliverableItemModel>>> GetAchievementDeliverablesBatchAsync(
            int[] achIds,
            int takePerAchievement = 10,
            int takeTargetsPerDeliverable = 5,
            int skipPerAchievement = 0
        )
        {
            var result = new Dictionary<int, IList<AchDeliverableItemModel>>();
            // Null or empty ids, or a zero or negative page size, return an empty map without
            // querying.
            if (achIds == null || achIds.Length == 0 || takePerAchievement <= 0)
            {
                return result;
            }

            // A negative skip is clamped to zero rather than rejected, which keeps the query's
            // Take of skip plus take from falling below take.
            if (skipPerAchievement < 0)
            {
                skipPerAchievement = 0;
            }

            var db = Db;

            // load links + deliverable in one go, project early
            var rows = await db.Set<CORAch>()
                .AsNoTracking()
                .Where(a => achIds.Contains(a.Id))
                .SelectMany(a => a.AchToDeliverable
                    .Where(l => l.Deliverable != null)
                    .OrderBy(l => l.CreatedAt)
                    .ThenBy(l => l.DeliverableId)
                    .Take(skipPerAchievement + takePerAchievement)
                    .Select(l => new
                    {
                        AchId = l.AchId,
                        DeliverableId = l.DeliverableId,
                        Description = l.Deliverable.Description,
                        Order = l.Deliverable.Order,
                        Conjunction = l.Deliverable.Conjunction,
                        LinkedAt = l.CreatedAt
                    })
                )
                .ToListAsync();

            // do the paging in memory per achievement
            var perAch = rows
                .GroupBy(r => r.AchId)
                .Select(g => new
                {
                    AchId = g.Key,
                    Page = g.OrderBy(x => x.LinkedAt)
                            .ThenBy(x => x.DeliverableId)
                            .Skip(skipPerAchievement)
                            .Take(takePerAchievement)
                            .ToList()
                })
                .Where(g => g.Page.Count > 0)
                .ToList();

            // Every page is empty here, for example when skip exceeds each achievement's link
            // count, so no targets are loaded.
            if (perAch.Count == 0)
            {
                return result;
            }

            // collect unique deliverable ids for batch targets
            var deliverableIds = perAch
                .SelectMany(g => g.Page)
                .Select(r => r.DeliverableId)
                .Distinct()
                .ToArray();

            // A target page size of zero or less makes this return an empty map, so every model
            // keeps its default target fields.
            var targetsByDeliverable =
                await GetDeliverableTargetsBatchAsync(db, deliverableIds, takeTargetsPerDeliverable);

            // build output: attach targets to each deliverable
            foreach (var g in perAch)
            {
                result[g.AchId] = g.Page
                    .Select(r =>
                    {
                        // Conjunction is passed on as the enum member's name through ToString.
                        var model = new AchDeliverableItemModel
                        {
                            DeliverableId = r.DeliverableId,
                            AchId = g.AchId,
                            Description = r.Description,
                            Order = r.Order,
                            Conjunction = r.Conjunction.ToString()
                        };

                        // A deliverable with no entry in the target map leaves Targets,
                        // TargetsTotal and TargetsHasMore at their defaults. That happens when it
                        // has no targets, when the feature is off, or when the target page size is
                        // zero.
                        if (targetsByDeliverable.TryGetValue(r.DeliverableId, out var tupl))
                        {
                            model.Targets = tupl.Targets;
                            model.TargetsTotal = tupl.Total;
                            // HasMore compares the full count with the loaded page: 8 targets and
                            // a page of 5 give a Total of 8, a Count of 5 and HasMore true.
                            model.TargetsHasMore = tupl.Total > tupl.Targets.Count;
                        }

                        return model;
                    })
                    .ToList();
            }

            return result;
        }
    }
}
