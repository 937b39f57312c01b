/*
 * Rule checks over the achievement link graph (CORAchToAch parent-to-child rows) and over an
 * achievement's own status and edit time. Each check returns typed evidence tuples and appends
 * short tags to a log buffer the caller passes in. The two graph checks load the whole link table
 * into memory and walk it there: the single-point-of-failure check works downward from the
 * achievement's parents, and the depth check climbs upward through parents. The outcome-risk check
 * instead queries only the links that touch the achievement, filtered to open achievements in the
 * database. None of these methods saves anything.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Core.Utility;

/// <summary>
/// The rule checks that the dependency fragility (DF-A, DF-B) and outcome risk evaluations call:
/// each returns the evidence items (type, text) that the explanation builders of those signals read.
/// </summary>
public partial class SignalsUtilityService : UtilityService, ISignalsUtilityService
{
    /// <summary>
    /// DF-A: a single direct supporting achievement, or supporting paths that look independent but
    /// converge on the same achievement(s) upstream (a hidden choke point when they feed many outcomes).
    /// </summary>
    private async Task<List<(string Type, string Evidence)>> EvaluateSinglePointOfFailureViolationsAsync(
        int achId,
        List<string> logBuffer,
        CancellationToken cancellationToken)
    {
        var violations = new List<(string Type, string Evidence)>();

        var allLinks = await Db.Set<CORAchToAch>()
            .AsNoTracking()
            .Select(l => new { l.ParentId, l.ChildId })
            .ToListAsync(cancellationToken);

        // Supporting achievements are the parents of achId, taken from links where it is the
        // child. Distinct stops two link rows to the same parent from hiding the fact that there
        // is only one supporter.
        List<int> supportingIds = allLinks
            .Where(l => l.ChildId == achId)
            .Select(l => l.ParentId)
            .Distinct()
            .ToList();

        // With exactly one supporter the check ends here with a single violation, so convergence
        // and the choke point are never evaluated for it.
        if (supportingIds.Count == 1)
        {
            violations.Add(("single-direct-support", $"Only one direct supporting achievement (Id={supportingIds[0]})."));
            logBuffer.Add("DF-A: SingleDirectSupport");
            return violations;
        }

        // Only zero supporters reach this point, and zero supporters yield no violation at all.
        if (supportingIds.Count < 2)
        {
            return violations;
        }

        // Parent-to-children adjacency for the whole graph; CollectDescendants uses it both for
        // each supporter and for achId.
        Dictionary<int, List<int>> childrenOf = allLinks
            .GroupBy(l => l.ParentId)
            .ToDictionary(g => g.Key, g => g.Select(l => l.ChildId).ToList());

        // The achievements reached from every supporting achievement: where the paths converge.
        HashSet<int>? convergence = null;
        // The first supporter's set seeds the intersection and later ones narrow it in place.
        // Example with achId 10: descendant sets {7, 9, 10} and {9, 10} intersect to {9, 10}, and
        // once 10 is removed below the converging list is [9].
        foreach (int supportingId in supportingIds)
        {
            HashSet<int> descendants = CollectDescendants(childrenOf, supportingId);
            if (convergence == null)
            {
                convergence = descendants;
            }
            else
            {
                convergence.IntersectWith(descendants);
            }
        }

        List<int> convergingIds = (convergence ?? [])
            .Where(id => id != achId)
            .OrderBy(id => id)
            .ToList();

        // If no node other than the achievement itself is shared, the supporting paths count as
        // parallel and nothing is reported.
        if (convergingIds.Count == 0)
        {
            return violations;
        }

        // The choke-point item depends on how many achievements lie below achId, not on how many
        // nodes converge. It is added before no-parallel-paths, so when both apply the list holds
        // them in that order.
        HashSet<int> downstream = CollectDescendants(childrenOf, achId);
        if (downstream.Count >= UpstreamChokePointThreshold)
        {
            violations.Add(("upstream-choke-point",
                $"Hidden choke point: multiple upstream outcomes depend on converging node(s) {string.Join(",", convergingIds)}"));
            logBuffer.Add($"DF-A: UpstreamChokePoint ({downstream.Count})");
        }

        // Added whenever a converging node exists, whether or not the choke-point item was added.
        violations.Add(("no-parallel-paths",
            $"Supporting paths appear independent but converge on achievement(s): {string.Join(",", convergingIds)}"));
        logBuffer.Add($"DF-A: NoParallelPaths (converges at {string.Join(",", convergingIds)})");

        return violations;
    }

    /// <summary>
    /// DF-B: the longest chain of parent links above the achievement, and that chain as "id -> id -> ...".
    /// </summary>
    private async Task<(int MaxDepth, string DeepestPath)> CalculateMaxDependencyDepthAsync(int achId, CancellationToken cancellationToken)
    {
        var allLinks = await Db.Set<CORAchToAch>()
            .AsNoTracking()
            .Select(l => new { l.ParentId, l.ChildId })
            .ToListAsync(cancellationToken);

        // Child-to-distinct-parents map, so the walk moves upward from achId.
        Dictionary<int, List<int>> parentsOf = allLinks
            .GroupBy(l => l.ChildId)
            .ToDictionary(g => g.Key, g => g.Select(l => l.ParentId).Distinct().ToList());

        List<int> deepest = [achId];
        // Depth-first search over whole paths rather than nodes. Each stack entry is a full path
        // starting at achId, and each push copies that path, so sibling branches never share a
        // list.
        var stack = new Stack<List<int>>();
        stack.Push([achId]);

        while (stack.Count > 0)
        {
            List<int> path = stack.Pop();
            int last = path[^1];
            bool extended = false;

            if (parentsOf.TryGetValue(last, out List<int>? parents))
            {
                foreach (int parentId in parents)
                {
                    // A cycle ends the path instead of looping.
                    if (path.Contains(parentId))
                    {
                        continue;
                    }
                    extended = true;
                    stack.Push([.. path, parentId]);
                }
            }

            // Only a path that could not be extended is a candidate. The strict > keeps the first
            // such path popped when lengths tie. Example: 10 with parent 4, whose only parent is
            // 2, gives [10, 4, 2].
            if (!extended && path.Count > deepest.Count)
            {
                deepest = path;
            }
        }

        // Depth counts links, not nodes. [10, 4, 2] returns (2, "10 -> 4 -> 2"), and an
        // achievement with no parents returns (0, "10").
        return (deepest.Count - 1, string.Join(" -> ", deepest));
    }

    /// <summary>
    /// Outcome risk: no links to other open achievements, linked achievements in a Warning or Critical
    /// status while this one is On Target, and no update for StaleUpdateDays days.
    /// </summary>
    private async Task<List<(string Type, string Detail)>> EvaluateOutcomeRiskViolationsAsync(
        CORAch ach,
        int achId,
        DateTime now,
        List<string> logBuffer,
        CancellationToken cancellationToken)
    {
        var violations = new List<(string Type, string Detail)>();

        // Open achievements that achId points to as a parent. Both queries exclude self-links, so
        // a link to itself never counts as a dependency.
        var children = await Db.Set<CORAchToAch>()
            .AsNoTracking()
            .Where(l => l.ParentId == achId && l.ChildId != achId && l.Child.Status.Open)
            .Select(l => new { l.Child.Id, StatusRef = l.Child.Status.InternalRef })
            .ToListAsync(cancellationToken);

        var parents = await Db.Set<CORAchToAch>()
            .AsNoTracking()
            .Where(l => l.ChildId == achId && l.ParentId != achId && l.Parent.Status.Open)
            .Select(l => new { l.Parent.Id, StatusRef = l.Parent.Status.InternalRef })
            .ToListAsync(cancellationToken);

        // Distinct compares the anonymous values by Id and StatusRef, so an achievement linked in
        // both directions appears once.
        var linked = children.Concat(parents).Distinct().ToList();

        if (linked.Count == 0)
        {
            violations.Add(("missing-dependency", "Achievement has no links to other open achievements."));
            logBuffer.Add("OR-1: MissingDependency");
        }
        else if (ach.Status?.InternalRef == StatusRefOnTarget)
        {
            // The inconsistency check runs only when links exist and this achievement's status ref
            // equals StatusRefOnTarget; a null Status never matches.
            var risky = linked
                .Where(a => a.StatusRef == StatusRefWarning || a.StatusRef == StatusRefCritical)
                .Select(a => a.Id)
                .ToList();

            if (risky.Count > 0)
            {
                violations.Add(("status-inconsistency",
                    $"{risky.Count} linked achievement(s) in Warning or Critical status while this achievement is On Target: {string.Join(",", risky)}"));
                logBuffer.Add($"OR-2: StatusInconsistency (count={risky.Count})");
            }
        }

        // Whole days, rounded down: 6.9 days since ModifiedAt gives 6. This check runs whatever
        // the two checks above found, so missing-dependency and stale-activity can be reported
        // together.
        int daysSinceUpdate = (int)Math.Floor((now - ach.ModifiedAt).TotalDays);
        if (daysSinceUpdate >= StaleUpdateDays)
        {
            violations.Add(("stale-activity", $"No updates for {daysSinceUpdate} days (threshold: {StaleUpdateDays})."));
            logBuffer.Add($"OR-3: StaleActivity ({daysSinceUpdate} days)");
        }

        return violations;
    }
}
