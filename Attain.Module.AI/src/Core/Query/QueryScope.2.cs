using Attain.Contract.Models;
using Attain.Core.Contract.Utility;

namespace Attain.Module.AI.Core.Query;

/// <summary>
/// Builds the Hypothesis scope: a <see cref="FilterModel"/> carrying only the subject's statuses and
/// range points, every point selected and a level of 0 raised to -1, optionally restricted by a range favorite.
/// </summary>
public static class QueryScope
{
    // Internal ref of the Deleted status.
    const string DeletedStatusRef = "8";

    public static FilterModel Build(
        SecurityScopeRoot root,
        int workspaceId,
        IEnumerable<StaItemModel> allStatuses,
        IEnumerable<FilterRangePointModel> rangePoints,
        FilterRangeFavoriteModel? rangeFavorite = null)
    {
        ArgumentNullException.ThrowIfNull(allStatuses);
        ArgumentNullException.ThrowIfNull(rangePoints);

        string subject = Subject(root);
        var statuses = allStatuses.Where(s => s.SubjectTitle == subject).ToList();
        if (statuses.Count == 0)
            throw new InvalidOperationException($"No cached statuses for subject '{subject}'; the scope would compile to an empty set.");

        // Every cached point selected with its order; a level of 0 becomes -1.
        var selected = rangePoints.Select(p => new FilterRangePointModel
        {
            Id = p.Id, Title = p.Title, Level = p.Level == 0 ? -1 : p.Level, MaxLevel = p.MaxLevel,
            IndDirection = p.IndDirection, Selected = true, Order = p.Order
        }).ToList();
        if (selected.Count == 0)
            throw new InvalidOperationException("No range points; the scope would compile to an empty set.");

        // A favorite selects only the points it stores, each at its stored level when one is given.
        if (rangeFavorite is not null)
        {
            foreach (var point in selected)
            {
                var pair = rangeFavorite.RangePointIdsWithLevels?.FirstOrDefault(pl => pl.Length != 0 && pl[0] == point.Id);
                point.Selected = pair is not null;
                if (pair is { Length: > 1 }) point.Level = pair[1];
            }

            if (selected.All(p => !p.Selected))
                throw new InvalidOperationException($"Range favorite '{rangeFavorite.InternalRef}' selects no range point; the scope would compile to an empty set.");
        }

        return new FilterModel
        {
            WorkspaceId = root == SecurityScopeRoot.Workspace ? workspaceId : 0,
            Statuses = statuses,
            RangePoints = selected,
            InactiveIndividuals = false,
            Deleted = false,
            KeywordSearch = string.Empty,
        };
    }

    /// <summary>
    /// Returns the subject's active status ids and its inactive status ids other than Deleted.
    /// </summary>
    public static QueryStatusKeywordIds StatusKeywordIds(SecurityScopeRoot root, IEnumerable<StaItemModel> allStatuses)
    {
        ArgumentNullException.ThrowIfNull(allStatuses);

        string subject = Subject(root);
        var statuses = allStatuses.Where(s => s.SubjectTitle == subject).ToList();
        return new QueryStatusKeywordIds(
            statuses.Where(s => s.Active).Select(s => s.Id).ToList(),
            statuses.Where(s => !s.Active && s.InternalRef != DeletedStatusRef).Select(s => s.Id).ToList());
    }

    // The status subject title: "Individual" for the individual root, "Achievement" otherwise.
    static string Subject(SecurityScopeRoot root) => root == SecurityScopeRoot.Individual ? "Individual" : "Achievement";
}
