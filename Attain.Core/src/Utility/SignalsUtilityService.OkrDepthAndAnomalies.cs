using Attain.Core.Contract.Utility;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Core.Utility
{
    public partial class SignalsUtilityService : UtilityService, ISignalsUtilityService
    {
        /// <summary>
        /// Calculates the maximum distance from a root achievement to any leaf node in the OKR hierarchy.
        /// Also returns the full path of the longest branch.
        /// </summary>
        /// <param name="rootAchId">The starting achievement ID (Tier 1).</param>
        /// <param name="cancellationToken"></param>
        /// <returns>A tuple containing the depth (0-indexed) and the Ach ID chain.</returns>
        public async Task<(int Depth, string Path)> CalculateOkrDepthAsync(int rootAchId, CancellationToken cancellationToken = default)
        {
            // 1. Fetch all hierarchy links
            var links = await this.Db.Set<CORAchToAch>()
                .AsNoTracking()
                .Select(l => new { l.ParentId, l.ChildId })
                .ToListAsync(cancellationToken);

            // 2. Build adjacency list for efficient traversal
            var adjacencyList = links
                .GroupBy(l => l.ParentId)
                .ToDictionary(g => g.Key, g => g.Select(l => l.ChildId).ToList());

            // 3. BFS Traversal to find max depth
            var visited = new HashSet<int>();
            var queue = new Queue<(int Id, int CurrentDepth, string Path)>();

            queue.Enqueue((rootAchId, 0, rootAchId.ToString()));
            visited.Add(rootAchId);

            int maxDepth = 0;
            string longestPath = rootAchId.ToString();

            while (queue.Count > 0)
            {
                var current = queue.Dequeue();

                if (current.CurrentDepth > maxDepth)
                {
                    maxDepth = current.CurrentDepth;
                    longestPath = current.Path;
                }

                if (adjacencyList.TryGetValue(current.Id, out var children))
                {
                    foreach (var childId in children)
                    {
                        if (!current.Path.Split(new[] { "->" }, StringSplitOptions.None).Contains(childId.ToString())) // Prevents infinite loops if hierarchy has cycles
                        {
                            queue.Enqueue((childId, current.CurrentDepth + 1, $"{current.Path}->{childId}"));
                        }
                    }
                }
            }

            return (maxDepth, longestPath);
        }

        /// <summary>
        /// Detects logical anomalies in the OKR structure:
        /// 1. Missing Relations: Achievement has no upstream or downstream dependencies.
        /// 2. Status Inconsistency: Achievement is 'OnTarget' but dependencies are 'Warning/Critical'.
        /// 3. Stale Activity: Achievement hasn't been updated in a set time period.
        /// </summary>
        public async Task<List<(string Type, string Description)>> DetectAnomaliesAsync(int achId, CORAch ach, DateTime now, List<string> logBuffer, CancellationToken cancellationToken = default)
        {
            var result = new List<(string Type, string Description)>();

            // Fetch relevant dependency IDs first — pure ID graph
            var links = await this.Db.Set<CORAchToAch>().AsNoTracking()
                .Where(l => l.ParentId == achId || l.ChildId == achId)
                .Select(l => new { l.ParentId, l.ChildId })
                .ToListAsync(cancellationToken);

            var parentIds = links.Where(l => l.ChildId == achId).Select(l => l.ParentId).Distinct().ToArray();
            var childIds = links.Where(l => l.ParentId == achId).Select(l => l.ChildId).Distinct().ToArray();
            var relatedIds = parentIds.Concat(childIds).Distinct().ToArray();

            // Query related entities with Status loaded — avoid per-element lazy loads
            var related = relatedIds.Length > 0
                ? await this.Db.Set<CORAch>().AsNoTracking()
                    .Include(a => a.Status)
                    .Where(a => relatedIds.Contains(a.Id))
                    .Select(a => new { a.Id, a.Status })
                    .ToListAsync(cancellationToken)
                : new[] { new { Id = 0, Status = default(REFStatus) } }.Take(0).ToList();

            bool hasUpstream = related.Any(a => parentIds.Contains(a.Id));
            bool hasDownstream = related.Any(a => childIds.Contains(a.Id));

            if (!hasUpstream && !hasDownstream)
            {
                result.Add(("missing-dependency", "Achievement is linked to no open items."));
                logBuffer.Add($"OR-1: MissingRelation");
            }

            // 2. Status Inconsistency Flag
            string rag = ach.Status?.InternalRef ?? "";
            bool isAchOnTrack = rag == StatusRefOnTarget;
            bool isAchRisky = rag == StatusRefWarning || rag == StatusRefCritical;

            int riskyDepCount = related.Count(a => { string r = a.Status?.InternalRef ?? ""; return r == StatusRefWarning || r == StatusRefCritical; });

            // Flag 1. If Ach is OnTarget but upstream/downstream links are risky
            if (isAchOnTrack && riskyDepCount > 0)
            {
                result.Add(("status-inconsistency", $"{riskyDepCount} upstream/downstream achievement(s) are in Warning or Critical state."));
                logBuffer.Add($"OR-2: StatusInconsistency (OnTarget with {riskyDepCount} risky deps)");
            }
            // Flag 2. If Ach is Risky but no links to upstream/downstream that are risky
            else if (isAchRisky && riskyDepCount == 0)
            {
                result.Add(("status-inconsistency", $"Achievement is Warning or Critical while no dependencies are in Warning or Critical status."));
                logBuffer.Add($"OR-2: StatusInconsistency (Ach risky without risky deps)");
            }

            // 3. Stale Activity Flag (>= 30 days)
            var mod = ach.ModifiedAt;
            var daysSinceUpdate = (now - mod).TotalDays;
            if (daysSinceUpdate >= StaleUpdateDays)
            {
                result.Add(("stale-activity", $"Achievement has not been updated in {Math.Floor(daysSinceUpdate)} days (threshold: {StaleUpdateDays})."));
                logBuffer.Add($"OR-3: StaleActivity ({Math.Floor(daysSinceUpdate)} days)");
            }


            return result;
        }
    }
}
