/*
 * Turns cached statuses and hierarchy range points into a FilterModel for one query scope, and
 * answers smaller questions about statuses for that scope. Every method keys statuses by the
 * subject title from Subject. That maps the people root to one title and every other root to the
 * other, so the workspace and any non-people root share one status set. Build filters the
 * statuses, copies and selects the points, then throws rather than return a scope that would match
 * nothing. The other methods only read their inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Attain.Contract.Models;
using Attain.Core.Contract.Utility;
using Newtonsoft.Json.Linq;

namespace Attain.Module.AI.Core.Query;

/// <summary>
/// Builds the database layer's FilterModel for a query scope and splits a subject's
/// cached statuses into active and inactive ids.
/// </summary>
public static class QueryScope
{
    /// <summary>
    /// Matched by ordinal string equality against InternalRef in Build, StatusKeywordIds and
    /// NamesDeletedStatus, so all three agree on which status is the deletion status.
    /// </summary>
    private const string DeletedStatusRef = "8";

    /// <summary>
    /// The SubjectTitle under which a scope's cached statuses are stored.
    /// </summary>
    private static string Subject(SecurityScopeRoot root) =>
        root == SecurityScopeRoot.Individuals ? "Individual" : "Achievement";

    /// <summary>
    /// Builds the request scope from the subject's cached statuses and the range points.
    /// Every point is selected unless a range favorite is given; then only the favorite's
    /// points are selected, at their submitted level. The workspace scope drops the subject's
    /// deletion status unless deleted records are requested, and the people scope drops
    /// inactive statuses unless they are requested. Only workspace queries carry the
    /// workspace id.
    /// </summary>
    public static FilterModel Build(
        SecurityScopeRoot root,
        int workspaceId,
        IEnumerable<StaItemModel> allStatuses,
        IEnumerable<FilterRangePointModel> rangePoints,
        FilterRangeFavoriteModel rangeFavorite = null,
        bool includeDeleted = false,
        bool includeInactivePeople = false)
    {
        // Only the two collections are required; a null rangeFavorite leaves every point selected.
        ArgumentNullException.ThrowIfNull(allStatuses);
        ArgumentNullException.ThrowIfNull(rangePoints);

        var subject = Subject(root);
        // Explicit deleted records are honoured only by the workspace scope.
        var deletedInScope = includeDeleted && root == SecurityScopeRoot.Achievements;
        // Each of the three Where clauses applies only to its own root. On a workspace build
        // without includeDeleted, the status with the deletion ref is dropped whatever its Active
        // flag. On a people build, every inactive status is dropped unless includeInactivePeople
        // is set. Any other root keeps all of the subject's statuses.
        var statuses = allStatuses
            .Where(s => s.SubjectTitle == subject)
            // On the workspace scope the subject's own deletion status is excluded
            // unless deleted records were requested.
            .Where(s => root != SecurityScopeRoot.Achievements || deletedInScope || s.InternalRef != DeletedStatusRef)
            // On the people scope inactive statuses are dropped unless requested.
            .Where(s => root != SecurityScopeRoot.Individuals || includeInactivePeople || s.Active)
            .ToList();
        if (statuses.Count == 0)
        {
            // An empty status filter compiles to an empty set rather than "no filter".
            throw new InvalidOperationException(
                $"No cached statuses for subject '{subject}'; the scope would compile to an empty set.");
        }

        // Each point is copied into a new model, so the Selected and Level changes below never
        // alter the caller's objects. Every copy starts selected, and a level of 0 is stored as -1
        // while any other level is kept.
        var points = rangePoints
            .Select(p => new FilterRangePointModel
            {
                Id = p.Id,
                Title = p.Title,
                Level = p.Level == 0 ? -1 : p.Level,
                MaxLevel = p.MaxLevel,
                IndDirection = p.IndDirection,
                Selected = true,
                Order = p.Order
            })
            .ToList();
        if (points.Count == 0)
        {
            throw new InvalidOperationException("No range points; the scope would compile to an empty set.");
        }

        if (rangeFavorite != null)
        {
            foreach (var point in points)
            {
                // Each favorite entry is an int array read as [pointId, level]; the first entry
                // whose first element equals the point's id wins, and empty arrays are skipped.
                // For example, entries [[5, 2], [7]] select point 5 at level 2 and point 7 at its
                // own level, and deselect every other point. A null RangePointIdsWithLevels
                // deselects all points, which the check below turns into an exception.
                var submitted = rangeFavorite.RangePointIdsWithLevels?
                    .FirstOrDefault(pl => pl.Length > 0 && pl[0] == point.Id);
                point.Selected = submitted != null;
                if (submitted != null && submitted.Length > 1)
                {
                    point.Level = submitted[1];
                }
            }

            if (points.All(p => !p.Selected))
            {
                throw new InvalidOperationException(
                    $"Range favorite '{rangeFavorite.InternalRef}' selects no range point; " +
                    "the scope would compile to an empty set.");
            }
        }

        // Non-workspace scopes get workspace id 0. Deleted reuses the workspace-only flag that
        // filtered the statuses, so the two never disagree.
        return new FilterModel
        {
            WorkspaceId = root == SecurityScopeRoot.Achievements ? workspaceId : 0,
            Statuses = statuses,
            RangePoints = points,
            InactiveIndividuals = false,
            Deleted = deletedInScope,
            KeywordSearch = string.Empty
        };
    }

    /// <summary>
    /// Resolves the subject title from the root and defers to the string overload.
    /// </summary>
    public static QueryStatusKeywordIds StatusKeywordIds(SecurityScopeRoot root, IEnumerable<StaItemModel> allStatuses) =>
        StatusKeywordIds(Subject(root), allStatuses);

    /// <summary>
    /// Splits the subject's status ids into active and inactive lists. The deletion ref is dropped
    /// only from the inactive list, and only for the title Subject gives the workspace root; an
    /// active status with that ref stays in the active list. For example, statuses 1 (active), 2
    /// (inactive) and 3 (inactive, deletion ref) under that title yield [1] and [2].
    /// </summary>
    public static QueryStatusKeywordIds StatusKeywordIds(string subject, IEnumerable<StaItemModel> allStatuses)
    {
        ArgumentNullException.ThrowIfNull(subject);
        ArgumentNullException.ThrowIfNull(allStatuses);
        var statuses = allStatuses.Where(s => s.SubjectTitle == subject).ToList();
        var excludeDeleted = Subject(SecurityScopeRoot.Achievements) == subject;
        return new QueryStatusKeywordIds(
            statuses.Where(s => s.Active).Select(s => s.Id).ToList(),
            statuses.Where(s => !s.Active && (!excludeDeleted || s.InternalRef != DeletedStatusRef)).Select(s => s.Id).ToList());
    }

    /// <summary>
    /// Whether a filter value selects the subject's own deletion status (INT_STA_REF 8) on
    /// an entity's own status dimension. Such a selection is an explicit request for deleted records.
    /// </summary>
    public static bool NamesDeletedStatus(QueryEntityEntry entry, IReadOnlyList<QueryFilter> filters, IEnumerable<StaItemModel> allStatuses)
    {
        ArgumentNullException.ThrowIfNull(entry);
        ArgumentNullException.ThrowIfNull(allStatuses);
        // The deletion status id is looked up only under the workspace root's subject title. With
        // none cached, or with no filters, nothing can name it and the answer is false.
        var deletedId = allStatuses.Where(s => s.SubjectTitle == Subject(SecurityScopeRoot.Achievements) && s.InternalRef == DeletedStatusRef)
            .Select(s => (int?)s.Id).FirstOrDefault();
        if (deletedId is null || filters == null)
        {
            return false;
        }

        foreach (var filter in filters)
        {
            // Dimensions are matched by name ignoring case. A filter is skipped when it names no
            // known dimension, a non-status dimension, or a status dimension with a StatusSubject
            // set, or when its value is null.
            var dimension = entry.Dimensions.FirstOrDefault(d =>
                string.Equals(d.Name, filter.Dimension, StringComparison.OrdinalIgnoreCase));
            if (dimension?.Kind != QueryDimensionKind.Status || dimension.StatusSubject != null || filter.Value is null) continue;
            // A filter value may be one token or a JArray of tokens; only integer tokens are
            // compared, so the id given as a JSON string does not count.
            IEnumerable<JToken> values = filter.Value as JArray ?? (IEnumerable<JToken>)new[] { filter.Value };
            if (values.Any(v => v.Type == JTokenType.Integer && v.Value<int>() == deletedId.Value)) return true;
        }

        return false;
    }

    /// <summary>Whether a request would touch the entity's own status memberships at all.</summary>
    public static bool UsesStatus(QueryEntityEntry entry, IReadOnlyList<QueryFilter> filters, string groupBy)
    {
        ArgumentNullException.ThrowIfNull(entry);
        // The group-by dimension is checked first; a null filter list then means only grouping can
        // touch statuses.
        if (IsStatusDimension(entry, groupBy)) return true;
        return filters != null && filters.Any(f => IsStatusDimension(entry, f.Dimension));
    }

    /// <summary>
    /// Name comparison ignores case, matching how NamesDeletedStatus looks up dimensions.
    /// </summary>
    internal static bool IsStatusDimension(QueryEntityEntry e, string name) =>
        e.Dimensions.Any(d => d.Kind == QueryDimensionKind.Status && string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
}
