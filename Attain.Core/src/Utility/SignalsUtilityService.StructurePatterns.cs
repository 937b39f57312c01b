/*
 * Detects structural patterns in the achievement dependency graph formed by CORAchToAch
 * parent-child links. DetectStructurePatterns loads the links and requires at least two distinct
 * direct parents of the target. It then hands off to DetectSupportingFlows, which reloads the
 * links and returns pattern keys with observations: single direct support, supporting paths that
 * converge, and a wide downstream fan-out. CollectDescendants supplies the reachability sets used
 * for the convergence test. DetectHiddenDependency is independent: it compares days since the
 * achievement changed against a length value stored for it in the hierarchy criteria lifecycle.
 */
using Attain.Core.Contract.Common;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Attain.Storage.Entities.SubQueryResults;
using Attain.Storage.Repositories;
using Microsoft.EntityFrameworkCore;
using System.Diagnostics.Metrics;
using System.Resources;
using System.Text;
using static Attain.Storage.DataContext;
using static Google.Apis.Requests.BatchRequest;

namespace Attain.Core.Utility;

/// <summary>
/// Contains methods related to special Signals functions
/// </summary>
[Microsoft.Extensions.DependencyInjection.ServiceExport(typeof(ISignalsUtilityService), typeof(Contract.IUtilityService))]
public partial class SignalsUtilityService : UtilityService, Contract.Utility.ISignalsUtilityService {

    /// <summary>
    /// Returns (key, observation) pairs and appends matching trace lines to the caller's logBuffer.
    /// With one parent only "single-direct-support" is possible. With two or more, the other two
    /// patterns are checked. With no parents the list is empty.
    /// </summary>
    public async Task<List<(string ClaimKey, string Observation)>> DetectSupportingFlows(int achId, List<string> logBuffer, CancellationToken cancellationToken) {

        List<(string ClaimKey, string Observation)> results = new List<(string, string)>();

        //   1. Build directed graph
        var allLinks = await this.Db.Set<CORAchToAch>()
            .AsNoTracking().Select(l => new dn<int, int>(l.ParentId, l.ChildId)).ToListAsync(cancellationToken);

        // ----------------------------------------------------
        //  DF-1  :  Single Direct Support
        // ----------------------------------------------------
        var parentsOfTarget = allLinks
    .Where(l => l.ChildId == achId)
    .Select(l => l.ParentId)
    .Distinct()
    .ToList();

        // Counted after Distinct, so duplicate links from the same parent still count as one
        // supporter.
        if (parentsOfTarget.Count == 1) {
            results.Add(("single-direct-support", $"Only one direct supporting achievement (Id={parentsOfTarget[0]})."));
            logBuffer.Add("DF-1: SingleDirectSupport");
        }

        // ----------------------------------------------------
        //  DF-2 / DF-3 : Build Descendant Sets for SupportingItem
        // ----------------------------------------------------
        if (parentsOfTarget.Count >= 2) {
            // Adjacency list from parent to children, so CollectDescendants can walk the graph
            // without rescanning allLinks.
            var childrenByParent = allLinks
                .GroupBy(l => l.ParentId)
                .ToDictionary(g => g.Key, g => g.Select(l => l.ChildId).ToList());

            // For each SupportingItem, collect all its descendants
            var ancestors = new Dictionary<int, HashSet<int>>();

            // Despite the dictionary name, each entry holds everything reachable downward from
            // that parent, not its ancestors.
            foreach (var parent in parentsOfTarget) {
                var set = CollectDescendants(childrenByParent, parent);
                ancestors[parent] = set;
            }

            // Find convergence nodes (intersection of all descendant sets)
            var convergence = ancestors.Values
                .Skip(1)
                .Aggregate(new HashSet<int>(ancestors.Values.First()),
                           (acc, next) => { acc.IntersectWith(next); return acc; });

            // Each parent links to achId, so achId is normally in every set and the intersection
            // is rarely empty.
            if (convergence.Count == 0) {
                return results;
            }

            // Drops the target itself, leaving only other shared nodes. Example: links 10→5, 11→5,
            // 10→30, 11→30 with achId 5 give descendant sets {5,30} and {5,30}, so mainAchIds is
            // [30].
            var mainAchIds = convergence
                .Where(id => id != achId)
                .OrderBy(id => id)
                .ToList();

            // An intersection holding only the target means the parents share nothing else, so no
            // pattern is reported.
            if (mainAchIds.Count == 0) {
                return results;
            }

            // ----------------------------------------------------
            //  DF-2  :  Upstream Choke Point
            //          - Target achievement depends on *multiple outcomes*
            //          - Those outcomes all depend on the converging node
            // ----------------------------------------------------

            // collect descendants of the target achievement
            var downstreamSet = new HashSet<int>();
            // Breadth-first walk from the target over all links. Each step filters the whole link
            // list again, so cost grows with links times visited nodes.
            var q = new Queue<int>();
            q.Enqueue(achId);

            while (q.Count > 0) {
                var current = q.Dequeue();
                foreach (var child in allLinks
                         .Where(l => l.ParentId == current)
                         .Select(l => l.ChildId)) {
                    // HashSet.Add returns false for nodes already seen, which stops cycles from
                    // looping forever.
                    if (downstreamSet.Add(child))
                        q.Enqueue(child);
                }
            }

            // The choke-point observation needs at least five distinct nodes below the target, and
            // the target itself is only counted if a cycle reaches it.
            if (downstreamSet.Count >= 5) {
                results.Add(("upstream-choke-point",
                             "Hidden choke point: multiple upstream outcomes depend on converging node(s) "
                             + string.Join(",", mainAchIds)));
                logBuffer.Add($"DF-2: UpstreamChokePoint ({downstreamSet.Count})");
            }

            // ----------------------------------------------------
            //  DF-3  :  “No Parallel Paths”
            //          - All supporting paths seem independent
            //          - But they still converge on at least one achievement upstream
            // ----------------------------------------------------
            results.Add(("no-parallel-paths",
                         "Supporting paths appear independent but converge on achievement(s): "
                         + string.Join(",", mainAchIds)));
            // Added whenever a shared node other than the target exists, whether or not the choke
            // point fired.
            logBuffer.Add($"DF-3: NoParallelPaths (converges at {string.Join(",", mainAchIds)})");
        }

        // Reached on the zero-parent, one-parent and both-pattern paths.
        return results;
    }



    /// <summary>
    /// Detect “jeopardy” scenarios where an Achievement may be hidden
    /// between its dependencies and a higher-level goal.
    /// </summary>

    public async Task<bool> DetectHiddenDependency(int achId, string signalTypeRef, CancellationToken cancellationToken) {

        // 1. Base date for “days since last antecedent update”
        var baseDate = await this.Db.Set<Storage.Entities.CORAchievement>().AsNoTracking().Where(a => a.Deleted == null && a.Id == achId).Select(a => a.Modified ?? a.Created).FirstOrDefaultAsync();
        // A default DateTime means no non-deleted achievement with this Id was found.
        if (baseDate == default) {
            return false;     // Achievement missing
        }
        // Uses Modified when set, otherwise Created, and compares whole calendar days, ignoring
        // time of day.
        var daysSinceUpdate = (CurrentTime.Date - baseDate.Date).Days;

        // Ignore tiny “post-upload” tweaks
        if (daysSinceUpdate <= 3) {
            // Changes within three days of the base date never count.
            return false;
        }

        // 2. Criteria length of the hierarchy criteria set, in a single query
        var criteriaLength = await this.Db.Set<COSRLifecycle>().AsNoTracking().Where(l => l.Deleted == null && l.Ref == UtilityService.SIGNAL_TYPE_HIERARCHY_CRITERIA_SET)
            .SelectMany(l => l.LifecycleStep).Where(s => s.Deleted == null && s.GenericType == Storage.DataContext.GDT_ACH && s.GenericValue == achId).SelectMany(s => s.GenericLinkItem)
            .Where(s => s.Deleted == null && s.SignalType == UtilityService.SIGNAL_TYPE_HIERARCHY_CRITERIA_LENGTH).Select(s => s.Value)
            .FirstOrDefaultAsync();

        // 3. NUMBER  – “MissingParentLink”
        if (daysSinceUpdate > criteriaLength) {
            // Example: last modified 10 days ago with a stored length of 7 gives true. A length of
            // 12 gives false.
            return true;
        }

        return false;

    }
    /// <summary>
    /// Returns true only when the target has at least two distinct parents and
    /// DetectSupportingFlows reports at least one pattern.
    /// </summary>
    public async Task<bool> DetectStructurePatterns(int achId, string signalTypeRef, CancellationToken cancellationToken) {
        // log
        StringBuilder logMessage = new StringBuilder();

        // The description only feeds the logMessage text built below.
        var achDescription = await this.Db.Set<Storage.Entities.CORAchievement>().AsNoTracking().Where(a => a.Deleted == null && a.Id == achId).Select(a => a.Description).FirstOrDefaultAsync();

        logMessage.AppendLine();
        logMessage.AppendLine($"→ Detect Structure Pattern. Id={achId}: \"{achDescription}\"");
        logMessage.AppendLine();

        //   1. Build directed graph
        var allLinks = await this.Db.Set<CORAchToAch>()
            .AsNoTracking().Select(l => new dn<int, int>(l.ParentId, l.ChildId)).ToListAsync(cancellationToken);

        logMessage.AppendLine($"   • Detecting support flows between {allLinks.Count} links");

        // ----------------------------------------------------
        //  DF-0 : Find direct supporting achievements
        // ----------------------------------------------------
        var parentsOfTarget = allLinks
             .Where(l => l.ChildId == achId)
             .Select(l => l.ParentId)
             .Distinct()
            .ToList();

        // Zero or one parent ends detection before the graph analysis, so "single-direct-support"
        // is never reported through this method.
        if (parentsOfTarget.Count == 0) {
            logMessage.AppendLine($"No upstreams detected");
            return false;
        } else if (parentsOfTarget.Count == 1) {
            logMessage.AppendLine($"Hanging one out: #Id {parentsOfTarget[0]}");
            return false;
        } else {
            foreach (int upstreamId in parentsOfTarget) {
                logMessage.AppendLine($"   • Found upstream: [{upstreamId}] → ");
            }
            // A fresh list is passed, so the trace lines from the flow detection are discarded.
            // The links are also queried again inside that call.
            var response2 = await this.DetectSupportingFlows(achId, new List<string>(), cancellationToken);

            // With two or more parents, results are non-empty only when the supporting paths share
            // a node besides the target.
            if (response2.Count > 0) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Iterative depth-first search returning every node reachable from start. Start itself appears
    /// only if a cycle leads back to it.
    /// </summary>
    private static HashSet<int> CollectDescendants(
    Dictionary<int, List<int>> children, int start) {
        var visited = new HashSet<int>();
        var stack = new Stack<int>();
        stack.Push(start);

        while (stack.Count > 0) {
            var n = stack.Pop();
            // Nodes with no outgoing links are absent from the dictionary and are treated as
            // leaves.
            if (children.TryGetValue(n, out var kids)) {
                foreach (var c in kids) {
                    // Marking nodes as visited when pushed, not when popped, keeps each node on
                    // the stack at most once.
                    if (visited.Add(c))
                        stack.Push(c);
                }
            }
        }
        // The set is empty when start has no children.
        return visited;
    }

}
