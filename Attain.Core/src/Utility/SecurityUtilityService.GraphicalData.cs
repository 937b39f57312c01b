/*
 * Builds raw SQL text for the achievement list and its graphical view, and runs the list count
 * query. PrepareAchListBaseQuery reads the list CTE script and fills its placeholders with clauses
 * from the workspace, primary, secondary, range, linked-achievement and owner helpers. The count
 * query and the graphical query are appended to that prefix. The graphical query also adds the
 * hierarchical CTE and the final hierarchical select. Filter values and the current account's
 * admin flag and individual id are written straight into the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Core.Security;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility;

/// <summary>
/// Prepare Achievement Lists related to Security Utility Service
/// </summary>
public partial class SecurityUtilityService : UtilityService, ISecurityUtilityService, IUtilityService, IServiceWithCache
{
    /// <summary>
    /// Counts read from FilteredList, so each of these strings only works when appended after the
    /// prefix from PrepareAchListBaseQuery, which must define that name.
    /// </summary>
    private const string SelectAchListCountQuery = "SELECT COUNT(*) FROM FilteredList WHERE IndRank = 1";
    /// <summary>
    /// Counts only rank-1 rows whose achievement has an inheritance link with Direction 0 or 2 from
    /// a level-1 root achievement.
    /// </summary>
    private const string SelectAchNestedForcedL1CountQuery = "SELECT COUNT(*) FROM FilteredList fl WHERE fl.IndRank = 1\r\n        AND EXISTS (SELECT 1 FROM CORAchToAch_Inheritance inh JOIN CORAch root ON root.Id = inh.Ach1Id AND root.[Level] = 1 WHERE inh.Ach2Id = fl.AchId AND inh.Direction IN (0, 2))";
    private const string SelectIndListCountQuery = "SELECT COUNT(*) FROM FilteredList WHERE ManagerRank = 1";
    private const int ScopedQueryTimeoutSeconds = 60;

    /// <summary>
    /// Builds the prefix with secondary filters on and default query type and bypass flags, then
    /// appends the rank-1 count. A COUNT(*) query yields one row, so First() reads that row.
    /// </summary>
    public int AchListCount(FilterModel filter)
    {
        var query = PrepareAchListBaseQuery(filter, true);
        query += " " + SelectAchListCountQuery;
        return Db.Database.SqlQueryRaw<int>(query).AsEnumerable().First();
    }

    // ── AchList SQL helpers ─────────────────────────────────────────────────
    /// <summary>
    ///  Builds the shared leading portion of the achievement-list query.
    /// </summary>
    /// <param name="filter">Filter criteria (keyword, statuses, owners, dates, workspace, ...).</param>
    /// <param name="withSecondary">Include the secondary filters (range points, types, priorities...).</param>
    /// <param name="queryType">Query variant; defaults to "Regular".</param>
    /// <param name="byPassTPFilter">Skip the types and priorities filter.</param>
    /// <param name="byPassOwnersFilter">Skip the owners filter.</param>
    /// <returns>The filtered-list SQL with <c>@conditions</c>/<c>@ownersConditions</c>/<c>@joins</c> replaced.</returns>
    private string PrepareAchListBaseQuery(
        FilterModel filter,
        bool withSecondary,
        string queryType = null,
        bool byPassTPFilter = false,
        bool byPassOwnersFilter = false)
    {
        // Both values come from the ambient account context, so the result depends on who is
        // calling and not only on the filter.
        var isAdmin = AccountContext.Current.IsAdmin;
        var individualId = AccountContext.Current.IndividualId;

        // @indId is replaced here, before the single-pass replacement below, so it is not part of
        // that dictionary.
        var achListTop = ReadSqlScript(SecurityScripts.AchList.Cte).StripSqlComments()
            .Replace("@indId", $"{individualId}");
        var conditions = "";
        var joins = "";
        string ownersConditions;
        string a2AConditions;
        string a2AJoins;

        // Computed before the null check because the workspace clause is the only condition a null
        // filter still gets.
        var workspaceConditions = PrepareAchListWorkspaceFilter(filter);
        // With no filter there are no extra joins, no owner clause and no range clause, so
        // non-admins are not limited by range points on this path.
        if (filter == null)
        {
            conditions = "";
            a2AJoins = "";
            conditions = $"WHERE {workspaceConditions}";
            ownersConditions = "";
            a2AConditions = "";
        }
        else
        {
            // The REFStatus join brings in alias s, which the AchOverdue clause in
            // PrepareAchListSecondaryFilter reads through s.[Open].
            if (filter.SelectedSecondaryFiltersOptionIds != null &&
                filter.SelectedSecondaryFiltersOptionIds.Contains(SecondaryFilterId.AchOverdue))
            {
                joins += @" 
                    JOIN REFStatus s ON s.Id = a.StatusId";
            }

            // && binds tighter than ||, so this joins indicators when either indicator secondary
            // filter is selected or when the Indicator keyword option is present. The ai alias is
            // needed by the indicator keyword and indicator subquery clauses.
            if (filter.SelectedSecondaryFiltersOptionIds != null &&
                filter.SelectedSecondaryFiltersOptionIds.Contains(SecondaryFilterId.AchNoFutureExpectedIndicators) ||
                filter.SelectedSecondaryFiltersOptionIds != null &&
                filter.SelectedSecondaryFiltersOptionIds.Contains(SecondaryFilterId.AchOverdueIndicators) ||
                filter.KeywordSearchOptions?.FirstOrDefault(o => o.Id == (int)KeywordSearchOption.Indicator) != null)
            {
                joins += @"
                    LEFT JOIN CORAchToAchIndicator a2ai ON a2ai.AchId = a.Id 
                    LEFT JOIN AchIndicator ai ON ai.Id = a2ai.IndicatorId";
            }

            // Brings in the tar alias that the DeliverableTarget keyword clause in
            // PrepareAchListPrimaryFilter searches.
            if (filter.KeywordSearchOptions?.FirstOrDefault(o => o.Id == (int)KeywordSearchOption.DeliverableTarget) != null)
            {
                joins += @" 
                    LEFT JOIN CORAchToAchDeliverable a2del ON a2del.AchId = a.Id 
                    LEFT JOIN AchDeliverableToAchTarget del2tar ON del2tar.DeliverableId = a2del.DeliverableId
                    LEFT JOIN AchTarget tar ON tar.Id = del2tar.TargetId";
            }

            // Clause order is workspace, primary, optional secondary, range (non-admins only),
            // then linked ids (only when the array is non-empty). Each helper starts its pieces
            // with AND, so they chain after the workspace clause.
            conditions =
                $@"WHERE {workspaceConditions} {PrepareAchListPrimaryFilter(filter)} {(withSecondary ? PrepareAchListSecondaryFilter(filter, isAdmin, byPassTPFilter) : "")} {(isAdmin ? "" : PrepareAchListRangeFilter(filter))}{(((filter.LinkedAchievementsIds?.Length ?? 0) == 0) ? "" : PrepareLinkedAchievementsFilter(filter))}";

            a2AJoins = "";
            a2AConditions = "";
            // The owner clause is a separate placeholder and carries its own WHERE keyword, unlike
            // the conditions above.
            ownersConditions = PrepareAchListOwnerFilter(filter, withSecondary, byPassOwnersFilter);
        }

        // Initialize and return query
        return ReplaceSqlPlaceholders(achListTop, new Dictionary<string, string>
        {
            ["conditions"] = conditions,
            ["ownersConditions"] = ownersConditions,
            ["a2aConditions"] = a2AConditions,
            ["joins"] = joins,
            ["a2aJoins"] = a2AJoins,
            ["accessType"] = isAdmin ? "Admin" : "Regular",
            ["queryType"] = string.IsNullOrEmpty(queryType) ? "Regular" : queryType
        });
    }

    /// <summary>
    /// Replaces all placeholders in a single pass, so inserted text is never scanned for further placeholders.
    /// </summary>
    private static string ReplaceSqlPlaceholders(string template, IReadOnlyDictionary<string, string> values)
    {
        // Keys are sorted longest first so that, where one key is a prefix of another, the longer
        // one is matched. Example: keys "joins" and "conditions" give the pattern
        // @(conditions|joins).
        var pattern = "@(" + string.Join("|", values.Keys.OrderByDescending(k => k.Length).Select(Regex.Escape)) + ")";
        // The match is case-sensitive, and any @name not in the dictionary is left as is. A null
        // value is written as an empty string.
        return Regex.Replace(template, pattern, m => values[m.Groups[1].Value] ?? "");
    }

    /// <summary>
    /// Workspace clause: the selected workspace, or production workspaces when none is selected.
    /// </summary>
    private string PrepareAchListWorkspaceFilter(FilterModel filter)
    {
        // With WorkspaceId 5, rows in workspace 5 match, and rows with no workspace also match
        // when workspace 5 is marked Production.
        if (filter != null && filter.WorkspaceId > 0)
        {
            return $@"( a.[WorkspaceId] = {filter.WorkspaceId}
                        OR ( a.[WorkspaceId] IS NULL AND EXISTS (SELECT 1 FROM CORWorkspace w WHERE w.Id = {filter.WorkspaceId} AND w.Production = 1) ) )";
        }

        // Zero, a negative WorkspaceId or a null filter fall back to rows with no workspace or
        // rows in any production workspace.
        return
            @"( a.[WorkspaceId] IS NULL OR EXISTS (SELECT 1 FROM CORWorkspace w WHERE w.Id = a.[WorkspaceId] AND w.Production = 1) )";
    }

    /// <summary>
    /// Prepare primary filter query
    /// </summary>
    /// <param name="filter">Filter object</param>
    /// <returns>Query string</returns>
    private string PrepareAchListPrimaryFilter(FilterModel filter)
    {
        // Get deleted status
        var deletedStatus = Db.Set<REFStatus>().Where(x => x.InternalRef == "8").FirstOrDefault()?.Id ?? 0;

        // Get statuses
        var statuses = filter.Statuses?.Select(s => s.Id).Union(filter.Deleted ? [deletedStatus] : []).ToList();
        // string.Join turns a null KeywordSearch into an empty string, which yields no keywords.
        // Example: "Sales O'Brien" becomes ["sales", "o''brien"].
        var keywords = string.Join(" ", new[] { filter.KeywordSearch }).ToLower()
            .Replace("'", "''") // escaping single quote
            .Split([" "], StringSplitOptions.RemoveEmptyEntries);

        // Prepare filters
        var filters = new StringBuilder();

        // StartDate, EndDate - Query Date Filter 
        if (filter.StartDate > DateTime.MinValue) filters.Append(
            $@"AND (a.[EndDate] IS NULL OR a.[EndDate] >= '{filter.StartDate:yyyy-MM-dd}')");
        // The two date checks keep achievements whose span overlaps the filter range, with a
        // missing start or end treated as open. Example: a filter of 2024-03-01 to 2024-03-31
        // keeps a row that ends on 2024-03-10.
        if (filter.EndDate < DateTime.MaxValue) filters.Append(
            $@"AND (a.[StartDate] IS NULL OR a.[StartDate] <= '{filter.EndDate:yyyy-MM-dd}')");

        // Statuses
        if (statuses?.Count > 0) filters.Append($@"AND a.[StatusId] IN ({string.Join(',', statuses)})");
        else filters.Append("AND 1 = 0");

        // Keywords
        if (keywords.Length > 0)
        {
            var keywordQuery = new List<string>();

            // Title search is the default. It applies when no options are given or when Title is
            // chosen. Each other field needs its option listed explicitly.
            var isTitle = filter.KeywordSearchOptions is not { Count: > 0 } || filter.KeywordSearchOptions.FirstOrDefault(o => o.Id == (int)KeywordSearchOption.Title) is not null;
            var isDescription = filter.KeywordSearchOptions is not null && filter.KeywordSearchOptions.FirstOrDefault(o => o.Id == (int)KeywordSearchOption.Deliverable) is not null;
            var isIndicators = filter.KeywordSearchOptions is not null && filter.KeywordSearchOptions.FirstOrDefault(o => o.Id == (int)KeywordSearchOption.Indicator) is not null;
            var isTargets = filter.KeywordSearchOptions is not null && filter.KeywordSearchOptions.FirstOrDefault(o => o.Id == (int)KeywordSearchOption.DeliverableTarget) is not null;

            if (isTitle)
            {
                // Inside one field every word must occur (AND), and the field groups are joined
                // with OR. Example: "q1 plan" with Title only gives (CHARINDEX('q1', a.[Title]) >
                // 0 AND CHARINDEX('plan', a.[Title]) > 0).
                var titleKeywords = keywords.Select(w => $"CHARINDEX('{w}', a.[Title]) > 0").ToList();
                keywordQuery.Add($@"({string.Join(" AND ", titleKeywords)})");
            }

            if (isDescription)
            {
                var descriptionKeywords = keywords.Select(w => $"CHARINDEX('{w}', a.[Description]) > 0").ToList();
                keywordQuery.Add($@"({string.Join(" AND ", descriptionKeywords)})");
            }

            // Check for Indicators (ID = 3, in the "KeywordSearchFilters" array)
            if (isIndicators)
            {
                // Relies on the ai alias that PrepareAchListBaseQuery joins when the Indicator
                // option is present.
                var indicatorKeywords = keywords.Select(w => $"CHARINDEX('{w}', ai.[Title]) > 0").ToList();
                keywordQuery.Add($@"({string.Join(" AND ", indicatorKeywords)})");
            }

            // Check for Targets (ID = 4, in the "keywordSearchOptions" array)
            if (isTargets)
            {
                var targetKeywords = keywords.Select(w => $"CHARINDEX('{w}', tar.[Title]) > 0").ToList();
                keywordQuery.Add($@"({string.Join(" AND ", targetKeywords)})");
            }

            // Can only be empty when options are given but none of them is Title, Deliverable,
            // Indicator or DeliverableTarget. In that case the keywords add no restriction here.
            if (keywordQuery.Count > 0)
            {
                filters.Append($@"AND ({string.Join(" OR ", keywordQuery)})");
            }
        }

        // Return filter
        filters.AppendLine();
        // The trailing newline keeps the next appended fragment off this line.
        return filters.ToString();
    }

    /// <summary>
    /// Return selected secondary filters
    /// </summary>
    /// <param name="filter">Filter object</param>
    /// <returns>Query string</returns>
    private string PrepareAchListSecondaryFilter(FilterModel filter, bool isAdmin, bool excludeTP = false)
    {
        // Get review status
        var reviewStatus = Db.Set<REFStatus>().FirstOrDefault(x => x.InternalRef == "16")?.Id ?? 0;

        // Prepare query
        var query = new StringBuilder();

        // excludeTP comes from byPassTPFilter and drops both the type and the priority clauses
        // together.
        if (!excludeTP)
        {
            query.Append(TypesCondition(filter));
            query.Append(PrioritiesCondition(filter));
        }

        // Check secondary filters
        if (filter != null && filter.SelectedSecondaryFiltersOptionIds != null)
        {
            if (filter.SelectedSecondaryFiltersOptionIds.Contains(SecondaryFilterId.AchNoEndDate))
            {
                query.Append($" AND a.EndDate IS NULL");
            }

            if (filter.SelectedSecondaryFiltersOptionIds.Contains(SecondaryFilterId.AchNoStartDate))
            {
                query.Append($" AND a.StartDate IS NULL");
            }

            if (filter.SelectedSecondaryFiltersOptionIds.Contains(SecondaryFilterId.AchOverdue))
            {
                // Uses alias s, which only exists when the base query added the REFStatus join for
                // this same option.
                query.Append($" AND GETUTCDATE() > a.EndDate AND s.[Open] = 1");
            }
            if (filter.SelectedSecondaryFiltersOptionIds.Contains(SecondaryFilterId.AchPendingApprovals))
            {
                // For non-admins, the approval and confirmation filters also require
                // i2i.IndDirection 0 or 2. Admins get no direction limit.
                query.Append($" AND a.Agree = 0 AND a.HideApproval = 0 {(isAdmin ? "" : "AND i2i.IndDirection IN(0, 2)")}");
            }

            if (filter.SelectedSecondaryFiltersOptionIds.Contains(SecondaryFilterId.AchPendingConfirmations))
            {
                query.Append($" AND a.Confirm = 1 {(isAdmin ? "" : "AND i2i.IndDirection IN(0, 2)")}");
            }

            if (filter.SelectedSecondaryFiltersOptionIds.Contains(SecondaryFilterId.AchPendingFirstTimeApproval))
            {
                query.Append($" AND a.Agree = 0 AND a.HideApproval = 0 {(isAdmin ? "" : "AND i2i.IndDirection IN (0, 2)")} AND a.AgreeCount = 0");
            }

            if (filter.SelectedSecondaryFiltersOptionIds.Contains(SecondaryFilterId.AchNoDeliverable))
            {
                query.Append($" AND (a.Description IS NULL OR TRIM(a.Description) = '')");
            }

            if (filter.SelectedSecondaryFiltersOptionIds.Contains(SecondaryFilterId.AchNoFutureExpectedIndicators))
            {
                // Correlated on the joined ai row, so it is evaluated per joined indicator and not
                // per achievement. A row with no indicator has ai.Id null and counts 0.
                query.Append($" AND (SELECT COUNT(*) FROM AchIndicator WHERE Id = ai.Id AND DueDate >= GETUTCDATE() AND StatusId = {reviewStatus}) = 0");
            }

            if (filter.SelectedSecondaryFiltersOptionIds.Contains(SecondaryFilterId.AchOverdueIndicators))
            {
                query.Append($" AND (SELECT COUNT(*) FROM AchIndicator WHERE Id = ai.Id AND DueDate < GETUTCDATE() AND StatusId = {reviewStatus}) > 0");
            }

            if (filter.SelectedSecondaryFiltersOptionIds.Contains(SecondaryFilterId.AchNoAchLinkedAbove))
            {
                // Keeps achievements that have no CORAchToAch row as a child and are not level 1.
                query.Append($" AND (SELECT COUNT(*) FROM CORAchToAch WHERE ChildId = a.Id) = 0 AND a.Level != 1");
            }

            if (filter.SelectedSecondaryFiltersOptionIds.Contains(SecondaryFilterId.AchNoAchLinkedBelow))
            {
                query.Append($" AND (SELECT COUNT(*) FROM CORAchToAch WHERE ParentId = a.Id) = 0");
            }
        }

        // Return query
        return query.ToString();
    }

    /// <summary>
    /// Returns an empty string when Types is null or empty, so no type restriction is added.
    /// </summary>
    private string TypesCondition(FilterModel filter)
    {
        var types = filter.Types?.Select(x => x.Id).ToList() ?? [];
        return types.Count > 0 ? " AND a.TypeId IN (" + string.Join(",", types) + ")" : "";
    }

    /// <summary>
    /// Priority id 0 also matches rows with a null Priority. Example: [0, 3] gives " AND
    /// (a.Priority IN (0, 3) OR Priority IS NULL)".
    /// </summary>
    private string PrioritiesCondition(FilterModel filter)
    {
        var priorities = filter.Priorities?.Select(x => x.Id).ToList() ?? [];
        return priorities.Count > 0
            ? $" AND (a.Priority IN ({string.Join(", ", priorities)}) {(priorities.Contains(0) ? "OR Priority IS NULL" : "")})"
            : "";
    }

    /// <summary>
    /// Get range points condition string
    /// </summary>
    /// <param name="filter"></param>
    private string PrepareAchListRangeFilter(FilterModel filter)
    {
        var conditionsList = "";
        if (filter != null && filter.RangePoints != null)
        {
            // Only selected range points count. For Above and Below, only the first selected
            // point's Level is used as the depth.
            var selectedPoints = filter.RangePoints.Where(x => x.Selected);
            var selfAndPeers = selectedPoints.Any(a => a.IndDirection == (int)Direction.Self);
            var superiors = selectedPoints.FirstOrDefault(a => a.IndDirection == (int)Direction.Above)?.Level;
            var subordinates = selectedPoints.FirstOrDefault(a => a.IndDirection == (int)Direction.Below)?.Level;
            var relatedOnly = selectedPoints.Any(a => a.IndDirection == (int)RangePoint.Other);

            // Example: superiors with Level 2 give "i2i.IndDirection = 1 AND i2i.IndDegree <= 2".
            // A Level equal to RangePoint.Other adds no degree limit.
            string DegreeClause(int? deg) => deg.HasValue && deg.Value != (int)RangePoint.Other ? $"AND i2i.IndDegree <= {deg.Value}" : "";

            conditionsList = conditionsList
                .SqlOrIf(selfAndPeers, "i2i.IndDirection = 0")
                .SqlOrIf(superiors, $"i2i.IndDirection = 1 {DegreeClause(superiors)}")
                .SqlOrIf(subordinates, $"i2i.IndDirection = 2 {DegreeClause(subordinates)}")
                .SqlOrIf(relatedOnly, "i2i.IndDirection IS NULL OR i2i.IndDirection = 3");
        }

        if (!string.IsNullOrWhiteSpace(conditionsList))
        {
            // The first four characters of the accumulated text are removed before the list is
            // wrapped as AND ( ... ).
            return $" AND ({conditionsList.Substring(4)})";
        }

        // No range points, or none selected, yields AND 1 = 0, so a non-admin with no selection
        // sees no rows.
        return "AND 1 = 0";
    }

    /// <summary>
    /// Called only when LinkedAchievementsIds is non-empty, which avoids an empty IN () list.
    /// </summary>
    private string PrepareLinkedAchievementsFilter(FilterModel filter)
    {
        var achIds = string.Join(',', filter.LinkedAchievementsIds);
        return $" AND a.Id IN ({achIds}) ";
    }

    /// <summary>
    /// Condition related to specified Owners and PreferredNames
    /// </summary>
    /// <param name="filter"></param>
    /// <param name="withSecondary"></param>
    private string PrepareAchListOwnerFilter(FilterModel filter, bool withSecondary = true, bool byPassOwnerFilter = false)
    {
        var conditions = new List<string>();
        // Unless inactive individuals are requested, rows must have s.[Open] = 1 or a null
        // s.[Open] in the owners part of the query.
        if (!filter.InactiveIndividuals)
        {
            conditions.Add("(s.[Open] = 1 OR s.[Open] IS NULL)");
        }

        // Owner ids are applied only when secondary filters are on and the bypass flag is off.
        // Example: Owners [0, 12, 15] gives (i.Id IN (12,15) OR i.Id IS NULL).
        if (filter.Owners is { Count: > 0 } && withSecondary && !byPassOwnerFilter)
        {
            var hasIndividuals = filter.Owners.Any(x => x.Id != 0);
            var hasUnassigned = filter.Owners.Any(x => x.Id == 0);
            var indIdsCondition = hasIndividuals
                ? $"i.Id IN ({string.Join(",", filter.Owners.Where(x => x.Id != 0).Select(x => x.Id))})"
                : "";
            var unassignedCondition = hasUnassigned ? "i.Id IS NULL" : "";
            var subconditions = new List<string>();
            if (!string.IsNullOrEmpty(indIdsCondition))
                subconditions.Add(indIdsCondition);
            if (!string.IsNullOrEmpty(unassignedCondition))
                subconditions.Add(unassignedCondition);

            if (subconditions.Count > 0)
            {
                conditions.Add($"({string.Join(" OR ", subconditions)})");
            }
        }

        // Each word must appear in "PreferredName-or-FirstName LastName". Quotes are doubled per
        // word after splitting.
        if (filter.KeywordSearchOptions?.FirstOrDefault(o => o.Id == (int)KeywordSearchOption.Owner) is not null && !string.IsNullOrWhiteSpace(filter.KeywordSearch))
        {
            var keywords = filter.KeywordSearch.ToLower().Split([' '], StringSplitOptions.RemoveEmptyEntries)
                .Select(w => $"CHARINDEX('{w.Replace("'", "''")}', COALESCE(i.PreferredName, i.FirstName) + ' ' + i.LastName) > 0").ToList();
            conditions.Add($"({string.Join(" AND ", keywords)})");
        }

        // An empty result leaves the @ownersConditions placeholder blank. Otherwise the pieces are
        // joined with AND behind a single WHERE.
        if (conditions.Count <= 0)
            return "";

        return "WHERE " + string.Join(" AND ", conditions);
    }

    /// <summary>
    /// Prepare the custom generic SQL query
    /// </summary>
    /// <param name="skip"></param>
    /// <param name="take"></param>
    /// <param name="order"></param>
    /// <param name="individualId"></param>
    /// <param name="withDescription"></param>
    private string SelectAch(int skip, int take, string order, int individualId, bool withDescription = false)
    {
        // Fills the select script's placeholders one after another. The order text is inserted
        // verbatim, so callers pass a clause such as the one from AchSortBy. Without description,
        // an empty-string column keeps the result shape unchanged.
        var achListBottom = ReadSqlScript(SecurityScripts.AchList.Select).StripSqlComments()
            .Replace("@skip", $"{skip}")
            .Replace("@take", $"{take}")
            .Replace("@order", order)
            .Replace("@indId", $"{individualId}")
            .Replace("@descriptionSelector", withDescription ? "a.[Description]" : "'' AS [Description]");

        return achListBottom;
    }

    /// <summary>
    /// Maps a sort reference to an ORDER BY body, usually with a.[Title] as the tie-breaker.
    /// Unknown values fall back to a.[Id] ASC.
    /// </summary>
    private static string AchSortBy(int sortRef)
    {
        switch (sortRef)
        {
            case EnumSortBy.A2A_ByEndDateAtoZ:
                return "a.[EndDate] ASC, a.[Title] ASC";
            case EnumSortBy.A2A_ByEndDateZtoA:
                return "a.[EndDate] DESC, a.[Title] ASC";
            case EnumSortBy.A2A_ByStartDateAtoZ:
                return "a.[StartDate] ASC, a.[Title] ASC";
            case EnumSortBy.A2A_ByStartDateZtoA:
                return "a.[StartDate] DESC, a.[Title] ASC";
            case EnumSortBy.A2A_ByNextDateAtoZ:
                return "a.[NextDate] ASC, a.[Title] ASC";
            case EnumSortBy.A2A_ByNextDateZtoA:
                return "a.[NextDate] DESC, a.[Title] ASC";
            case EnumSortBy.A2A_ByLastModifiedDateAtoZ:
                return "a.[ModifiedAt] ASC";
            case EnumSortBy.A2A_ByLastModifiedDateZtoA:
                return "a.[ModifiedAt] DESC";
            case EnumSortBy.A2A_ByNameAtoZ:
                return "a.[Title] ASC";
            case EnumSortBy.A2A_ByNameZtoA:
                return "a.[Title] DESC";
            case EnumSortBy.A2A_ByStatusAtoZ:
                return "s.[Order] ASC, a.[Title] ASC";
            case EnumSortBy.A2A_ByMtGt:
                return "a.[HideApproval] ASC, a.[Agree] ASC, IsManagerOfOwner DESC, IsOwner DESC, a.[Title]";
            case EnumSortBy.A2A_ByLNameAtoZ:
                return "[OwnerLastName] ASC, [OwnerPreferredName] ASC, [OwnerFirstName] ASC, a.[Title] ASC";
            case EnumSortBy.A2A_ByLNameZtoA:
                return "[OwnerLastName] DESC, [OwnerPreferredName] DESC, [OwnerFirstName] DESC, a.[Title] ASC";
            case EnumSortBy.A2A_ByPriority:
                // ISNULL with the largest int pushes rows with no priority after every set
                // priority.
                return "ISNULL(a.[Priority], 2147483647), a.[Priority] ASC, s.[Order] ASC, a.[Title] ASC";
            case EnumSortBy.A2A_ByReviewStatus:
                return "a.[ReviewStatusId] ASC, a.[Title] ASC";
            case EnumSortBy.A2A_ByClosedStatusFirst:
                return "a.[Complete] DESC, s.[Order] ASC, a.[Title] ASC";
            case EnumSortBy.A2A_ByClosedStatusLast:
                return "a.[Complete] ASC, s.[Order] ASC, a.[Title] ASC";
            default:
                return "a.[Id] ASC"; // EnumSortBy.A2A_ByNone
        }
    }
    /// <summary>
    /// Prepares the SQL query used to retrieve graphical data for achievements, including CTEs for individual
    /// filtering and hierarchical relationships.
    /// </summary>
    /// <param name="filter">The filter criteria used to determine which achievements and individuals are included in the graphical data
    /// query.</param>
    /// <param name="withSecondary">true to include secondary filters in the query; otherwise, false.</param>
    /// <returns>A SQL query string that, when executed, returns graphical data for achievements based on the specified
    /// filter and options.</returns>
    private string PrepareAchGraphicalQuery(FilterModel filter, bool withSecondary)
    {
        // The three parts are concatenated with no separator in this order: list CTE prefix,
        // hierarchical CTEs, final select. Only step 1 depends on the filter, and it uses the
        // default query type and no bypass flags.
        var queryStep1Extended = PrepareAchListBaseQuery(filter, withSecondary); // for Individuals Filter CTE
        var queryStep2Extended = PrepareAchHierarchicalCte(); // for 2 CTEs in AchHierarchical.sql
        var querystep3Extended = ReadSqlScript(SecurityScripts.AchHierarchical.SelectAch1).StripSqlComments(); // run at the end
        var extendedQuery = $"{queryStep1Extended}{queryStep2Extended}{querystep3Extended}";

        return extendedQuery;
    }


    private string PrepareAchHierarchicalCte(bool forcedL1 = false)
    {
        var rootsCondition = forcedL1
            ? "EXISTS (SELECT 1 FROM CORAch root WHERE root.Id = inh.Ach1Id AND root.[Level] = 1)"
            : "a2a.Id IS NULL";

        return ReadSqlScript(SecurityScripts.AchHierarchical.Cte)
            .StripSqlComments()
            .Replace("@rootsCondition", rootsCondition);
    }

}
