/*
 * Turns a validated records request plus a registry entry into one parameterized SQL batch per
 * join path and workspace. Compile picks the result shape, fans the entry's join paths out over
 * the workspace scope, and collects plain notes about how counts were made. For each path and
 * workspace it builds a WHERE clause and a SELECT with its own ParameterBag. With more than one
 * batch, each SELECT returns only ids so the plan can merge them; with a single batch, each SELECT
 * returns finished rows. Text tokens from the registry are always bound as parameters and never
 * inlined.
 */
using System.Text;

using Newtonsoft.Json.Linq;

using Attain.Core.Contract.Utility;


namespace Attain.Module.AI.Core.Query;

/// <summary>
/// Compiles a validated <see cref="QueryRecordsRequest"/> into one parameterized SQL batch per join path and workspace.
/// The compiler assumes the request was validated
/// (<see cref="QueryRequestValidator"/>); it adds only what depends on the registry and context:
/// dimension columns, text tokens, status keywords and the time window.
/// </summary>
public static class QueryCompiler
{
    /// <summary>The default and maximum result row count for a listing or grouped compile.</summary>
    public const int DefaultTop = 50;

    /// <summary>
    /// Compiles the request into one batch per (path, workspace). With more than one batch, each compiles at id level
    /// so the plan can union them by id.
    /// </summary>
    public static QueryPlan Compile(QueryRecordsRequest request, QueryEntityEntry entry, QueryCompileContext context)
    {
        // The request is assumed already validated, so unknown dimension or measure names are not
        // reported here; Dimension and Measure use First and throw InvalidOperationException when
        // no name matches.
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(entry);
        ArgumentNullException.ThrowIfNull(context);

        // Top and Skip are taken as given; DefaultTop only fills in when Top is absent.
        int top = request.Top ?? DefaultTop;
        int skip = request.Skip ?? 0;
        // The shape follows the measure: no measure gives Listing, a measure without groupBy gives
        // Scalar, and a measure with groupBy gives Grouped. The function name is lower-cased so
        // the later comparisons against "count" ignore case.
        string? fn = request.Measure?.Fn?.ToLowerInvariant();
        QueryShape shape = fn == null ? QueryShape.Listing :
            request.GroupBy == null ? QueryShape.Scalar : QueryShape.Grouped;
        QueryDimension? group = request.GroupBy == null ? null : Dimension(entry, request.GroupBy);
        bool groupByWorkspace = group?.Kind == QueryDimensionKind.Workspace;
        // Count needs no measure expression because it counts distinct entity ids; every other
        // function resolves the expression named by Measure.Of.
        QueryMeasureExpr? measureExpr = fn is null or "count" ? null : Measure(entry, request.Measure!.Of);

        // An empty scope becomes the single workspace 0, so organization-rooted paths still yield
        // one batch rather than none.
        var workspaceScope = context.WorkspaceScope.Distinct().ToList();
        if (workspaceScope.Count == 0)
        {
            workspaceScope.Add(0);
        }

        // Step 1 — one (path, workspace) pair per join path; individual-rooted paths do not depend on the workspace.
        var resolvedPaths = new List<(QueryJoinPath Path, int Workspace)>();
        // For example, an individuals-rooted path and an organizations-rooted path with the scope
        // {3, 7} give three pairs: (individuals, 0), (organizations, 3) and (organizations, 7).
        foreach (QueryJoinPath path in entry.Paths)
        {
            if (path.Root == QuerySecurityRoot.Individuals)
            {
                resolvedPaths.Add((path, 0));
            }
            else
            {
                resolvedPaths.AddRange(workspaceScope.Select(w => (path, w)));
            }
        }

        // Any second pair switches every batch to id-level output, and only count can be merged by
        // id, so avg, min and max are refused here before any SQL is built.
        bool union = resolvedPaths.Count > 1;
        if (union && fn is not null and not "count")
        {
            throw new QueryCompileException(
                $"Measure '{fn}' is not supported on '{entry.Entity}' across several join paths or workspaces; use count, or narrow to one workspace.");
        }

        // Step 2 — aggregate basis and notes.
        var notes = new List<string>();
        if (context.Window is not null)
        {
            // When the entry has no time dimension the name in this note comes out empty, and
            // BuildWhere adds no window predicate.
            notes.Add($"time window: {context.Window.Description}, applied to '{PrimaryTime(entry)?.Name}'");
        }

        // The org dimension comes from the grouping when it is an org dimension, otherwise from
        // the first filter on an org dimension; every filter name is looked up here, so an unknown
        // one throws.
        QueryDimension? orgDimension = group?.Kind == QueryDimensionKind.Org
            ? group
            : request.Filters?.Select(f => Dimension(entry, f.Dimension)).FirstOrDefault(d => d.Kind == QueryDimensionKind.Org);
        if (orgDimension != null)
        {
            // The wording depends on whether any join path reaches organizations and departments
            // through the owners' membership joins; otherwise the note speaks of people belonging
            // to several units.
            notes.Add(entry.Paths.Any(p => p.JoinFromRootSql.Contains("LEFT JOIN CORIndToOrg i2o ON i2o.IndId = own.IndId LEFT JOIN COROrg org ON org.Id = i2o.OrgId LEFT JOIN CORIndToDepartment i2d ON i2d.IndId = own.IndId LEFT JOIN CORDepartment dep ON dep.Id = i2d.DepartmentId", StringComparison.Ordinal))
                ? orgDimension.Name + " derives from the owners' membership; a multi-owner achievement contributes once per owner " + orgDimension.Name
                : "a person in several " + orgDimension.Name + "s contributes once per " + orgDimension.Name);
            if (group?.Kind == QueryDimensionKind.Org)
            {
                notes.Add($"the 'No {orgDimension.Name}' bucket (null groupKey) is the people in no {orgDimension.Name}; organizations and departments are separate tables and tenants use one or the other as their unit");
            }
        }

        if (group?.Kind == QueryDimensionKind.Individual)
        {
            notes.Add("buckets are people; a record with several " + group.Name + "s contributes once per person");
        }

        // This note is added only when the author dimension has its own group key expression.
        if (group is not null && group.Kind == QueryDimensionKind.Author && group.GroupKeySql != null)
        {
            notes.Add("author buckets are people (individual ids; a note written through a proxy counts for the proxied person); a null groupKey = an account with no person record, labelled with its login, or Unknown when the label is null");
        }

        // Listing notes mention proxies only when the entity has an author dimension with a proxy
        // column.
        if (shape == QueryShape.Listing && entry.Dimensions.Any(d => d.Kind == QueryDimensionKind.Author && d.ProxyColumnSql != null))
        {
            notes.Add("a note saved through a proxy has the author '<saver> on behalf of <person>'; author filters and groups count it for that person");
        }

        if (measureExpr?.Name is "daysToClosure")
        {
            notes.Add("daysToClosure covers closed records only (never-closed rows are excluded)");
        }

        if (measureExpr?.Name is "daysToEndDate")
        {
            notes.Add("daysToEndDate excludes rows without an end date");
        }

        if (measureExpr?.Name is "daysOverdue")
        {
            notes.Add("daysOverdue covers overdue indicators only (rows not overdue are excluded)");
        }

        // With union, the notes record that count is taken over distinct ids merged from all
        // batches.
        if (union && fn == "count")
        {
            notes.Add("count is over distinct entity ids across all join paths");
        }

        // Only the first range filter is described; BuildWhere adds no row predicate for it.
        QueryFilter? rangeFilter = request.Filters?.FirstOrDefault(f => Dimension(entry, f.Dimension).Kind == QueryDimensionKind.Range);
        if (rangeFilter != null)
        {
            notes.Add($"range '{rangeFilter.Value}' applied to the security scope (the ownership range of the achievements)");
        }

        // Step 3 — one batch per resolved (path, workspace).
        var batches = new List<CompiledBatch>();
        foreach (var (path, workspace) in resolvedPaths)
        {
            SecurityScopeRoot root = path.Root == QuerySecurityRoot.Individuals ? SecurityScopeRoot.Individuals : SecurityScopeRoot.Achievements;
            // Each batch gets a fresh bag, so placeholder numbering restarts at @p0 and every
            // batch carries only its own values.
            var bag = new ParameterBag();
            string where = BuildWhere(request, entry, root, context, bag);
            string selectSql;
            // Union batches return id-level rows for merging; a single batch returns rows that are
            // already aggregated and paged.
            if (union)
            {
                selectSql = BuildIdLevelSelect(shape, entry, path, group, groupByWorkspace, measureExpr, where, top, skip, bag);
            }
            else
            {
                selectSql = BuildFinishedSelect(shape, entry, path, group, fn, measureExpr, where, top, skip, bag);
            }

            // A second pass binds any text tokens still left in the joins or WHERE clause; field
            // tokens were already replaced inside ListingSelect.
            selectSql = BindTextTokens(selectSql, bag, new Dictionary<string, string>());
            batches.Add(new CompiledBatch(root, workspace, selectSql, bag.Values));
        }

        // Only listings report JSON columns; aggregate shapes project no entity fields.
        List<string> jsonColumns = shape == QueryShape.Listing
            ? entry.Fields.Where(f => f.Json).Select(f => f.Name).ToList()
            : new List<string>();
        return new QueryPlan(
            shape,
            batches,
            union,
            fn,
            groupByWorkspace,
            top,
            skip,
            notes,
            jsonColumns,
            entry.ListingAscending);
    }

    private static string BuildWhere(QueryRecordsRequest request, QueryEntityEntry entry, SecurityScopeRoot root, QueryCompileContext context, ParameterBag bag)
    {
        // Starting from an always-true predicate lets every filter be appended as " AND ..."
        // without tracking whether it is the first.
        var sb = new StringBuilder("WHERE 1 = 1");
        foreach (QueryFilter filter in request.Filters ?? Array.Empty<QueryFilter>())
        {
            QueryDimension dimension = Dimension(entry, filter.Dimension);
            // The operator is lower-cased once so every comparison below ignores case.
            string op = filter.Op.ToLowerInvariant();
            switch (dimension.Kind)
            {
                case QueryDimensionKind.Link:
                    // A link dimension's column SQL is a whole predicate; exists keeps it as is
                    // and any other operator wraps it in NOT.
                    sb.Append(op == "exists"
                        ? " AND " + dimension.ColumnSql
                        : " AND NOT (" + dimension.ColumnSql + ")");
                    break;
                case QueryDimensionKind.Org when op is "exists" or "notexists":
                    // A membership-existence filter, not an id = ... comparison.
                    sb.Append(op == "exists" ? " AND " + dimension.ColumnSql + " IS NOT NULL" : " AND " + dimension.ColumnSql + " IS NULL");
                    break;
                // An equality on a time dimension matches the whole calendar day: for day D it
                // becomes column >= D at midnight and column < D plus one day, so any time of day
                // on D matches.
                case QueryDimensionKind.Time when op == "eq":
                    DateTime day = DateTime.Parse(filter.Value!.ToString()).Date;
                    sb.Append($" AND {dimension.ColumnSql} >= {bag.Add(day)} AND {dimension.ColumnSql} < {bag.Add(day.AddDays(1))}");
                    break;
                // A range value must be a JSON object; from and to are both optional and are
                // skipped when missing or explicit null.
                case QueryDimensionKind.Time:
                    var bounds = (JObject)filter.Value;
                    JToken? from = bounds["from"];
                    if (from is not null and not { Type: JTokenType.Null })
                    {
                        sb.Append($" AND {dimension.ColumnSql} >= {bag.Add(DateTime.Parse(from.ToString()).Date)}");
                    }

                    JToken? to = bounds["to"];
                    if (to is not null and not { Type: JTokenType.Null })
                    {
                        // The to bound covers its whole day: the value is moved to midnight of the
                        // following day and compared with <.
                        sb.Append($" AND {dimension.ColumnSql} < {bag.Add(DateTime.Parse(to.ToString()).Date.AddDays(1))}");
                    }

                    break;
                case QueryDimensionKind.Author:
                    sb.Append(" AND ").Append(Negate(op, AuthorPredicate(dimension, filter.Value!, context.CurrentAccountId, context.CurrentIndividualId, bag)));
                    break;
                case QueryDimensionKind.Individual:
                    sb.Append(" AND ").Append(Negate(op, IndividualPredicate(dimension, filter.Value!, context.CurrentIndividualId, bag)));
                    break;
                case QueryDimensionKind.Status:
                    sb.Append(" AND ").Append(Negate(op, StatusPredicate(dimension, op, filter.Value!, root, context, bag)));
                    break;
                case QueryDimensionKind.Workspace:
                case QueryDimensionKind.Range:
                    break; // The workspace and the ownership range narrow the security scope, not the rows.
                default:
                    // Any other kind compares integer ids; in and notin expect a JSON array, every
                    // other operator is an equality on one integer, and ne and notin are negated.
                    if (op is "in" or "notin")
                    {
                        IEnumerable<object?> values = ((JArray)filter.Value!).Select(t => (object?)t.Value<int>());
                        sb.Append(" AND ").Append(Negate(op, $"{dimension.ColumnSql} IN ({string.Join(", ", values.Select(bag.Add))})"));
                    }
                    else
                    {
                        sb.Append(" AND ").Append(Negate(op, $"{dimension.ColumnSql} = {bag.Add(filter.Value!.Value<int>())}"));
                    }

                    break;
            }
        }

        // The window always applies to the primary time dimension, with From inclusive and
        // ToExclusive exclusive, on top of any explicit time filter.
        if (context.Window is not null)
        {
            QueryDimension? timeDimension = PrimaryTime(entry);
            if (timeDimension != null)
            {
                sb.Append($" AND {timeDimension.ColumnSql} >= {bag.Add(context.Window.From)} AND {timeDimension.ColumnSql} < {bag.Add(context.Window.ToExclusive)}");
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Only ne and notin invert the predicate; eq, in and any other operator leave it unchanged.
    /// The whole predicate is wrapped so that OR clauses inside it are negated together.
    /// </summary>
    private static string Negate(string op, string predicate) =>
        op is "ne" or "notin" ? "NOT (" + predicate + ")" : predicate;

    // Two different multi-select semantics: a list is an any-of set; only notin absents the rows.
    private static string AuthorPredicate(QueryDimension dimension, JToken value, int currentAccountId, int currentIndividualId, ParameterBag bag)
    {
        // A value may be "me" (the current account) or an individual id (matched through that person's accounts).
        var values = value is JArray array ? array.ToList() : new List<JToken> { value };
        // The accountIds list holds parameter names, not values, so the same placeholders serve
        // both the account subquery and the proxy comparison.
        var clauses = new List<string>();
        var accountIds = new List<string>();
        // "me" matches the current account directly, in any letter case.
        if (values.Any(t => t.Type == JTokenType.String && string.Equals(t.ToString(), "me", StringComparison.OrdinalIgnoreCase)))
        {
            clauses.Add(dimension!.ColumnSql + " = " + bag.Add(currentAccountId));
        }
        // Every entry other than "me" is read as an integer individual id and matched through that
        // person's accounts.
        var list = values.Where(t => !(t.Type == JTokenType.String && string.Equals(t.ToString(), "me", StringComparison.OrdinalIgnoreCase))).Select(t => (object?)t.Value<int>()).ToList();
        if (list.Count > 0)
        {
            accountIds.AddRange(list.Select(bag.Add));
            clauses.Add(dimension!.ColumnSql + " IN (SELECT acc.Id FROM CORAccount acc WHERE acc.IndId IN (" + string.Join(", ", accountIds) + "))");
        }

        // Two clauses are joined with OR and parenthesized so the result stays one predicate when
        // negated or ANDed.
        string between = clauses.Count == 1 ? clauses[0] : "(" + string.Join(" OR ", clauses) + ")";
        if (dimension.ProxyColumnSql is null)
        {
            return between;
        }

        // For the proxy case "me" adds the current individual id, because the proxy column holds a
        // person, not an account. For example, with ["me", 42], a bag already holding @p0 for the
        // current account and @p1 for 42, the targets become @p1 and a new @p2 for the current
        // individual.
        var targets = values.Any(t => t.Type == JTokenType.String && string.Equals(t.ToString(), "me", StringComparison.OrdinalIgnoreCase))
            ? accountIds.Concat(new[] { bag.Add(currentIndividualId) }).ToList()
            : accountIds;
        // A single target compares with =; several targets use IN over their parameter names.
        string onProxy = targets.Count == 1 ? dimension.ProxyColumnSql + " = " + targets[0] : dimension.ProxyColumnSql + " IN (" + string.Join(", ", targets) + ")";
        // Without a proxy the author column decides; with one, the proxied person does.
        return $"(({dimension.ProxyColumnSql} IS NULL AND {between}) OR ({dimension.ProxyColumnSql} IS NOT NULL AND {onProxy}))";
    }

    // "me" plus ids in a list is union semantics, consistent with author.
    private static string IndividualPredicate(QueryDimension dimension, JToken value, int currentIndividualId, ParameterBag bag)
    {
        // "me" is replaced by the current individual id before de-duplication, so ["me", 9] when
        // the current individual is 9 collapses to one value and compiles to column = @pN.
        List<int> values = (value is JArray array ? array.ToList() : new List<JToken> { value })
            .Select(t => t.Type == JTokenType.String && string.Equals(t.ToString(), "me", StringComparison.OrdinalIgnoreCase) ? currentIndividualId : t.Value<int>())
            .Distinct()
            .ToList();
        return values.Count == 1
            ? dimension.ColumnSql + " = " + bag.Add(values.First())
            : dimension.ColumnSql + " IN (" + string.Join(", ", values.Select(i => bag.Add(i))) + ")";
    }

    // A status keyword expands to the open or closed status ids of the dimension's subject, or of the root when it has none.
    private static string StatusPredicate(QueryDimension dimension, string op, JToken value, SecurityScopeRoot root, QueryCompileContext context, ParameterBag bag)
    {
        // Expand maps a keyword to status ids. It uses the subject's keyword table when the
        // dimension names a subject, otherwise the table for the security root, and throws if the
        // context lacks the needed table.
        IReadOnlyList<int> Expand(string keyword)
        {
            QueryStatusKeywordIds statusKeywords = default!;
            if (dimension.StatusSubject is { } subject)
            {
                if (context.SubjectStatusKeywords?.TryGetValue(subject, out statusKeywords) != true)
                {
                    throw new InvalidOperationException($"Status keywords are not resolved for the {subject} subject; the tool must supply them in the compile context.");
                }
            }
            else if (context.StatusKeywords?.TryGetValue(root, out statusKeywords) != true)
            {
                throw new InvalidOperationException($"Status keywords are not resolved for the {root} root; the tool must supply them in the compile context.");
            }

            // A keyword listed as open yields the open ids; every other keyword yields the closed
            // ids.
            return QueryRequestValidator.OpenStatusKeywords.Contains(keyword, StringComparer.OrdinalIgnoreCase) ? statusKeywords.Open : statusKeywords.Closed;
        }

        // An integer status with eq is compared directly and needs no keyword tables.
        if (op == "eq" && value.Type == JTokenType.Integer)
        {
            return dimension.ColumnSql + " = " + bag.Add(value.Value<int>());
        }

        // Integers in a list are kept as ids and keywords are expanded; duplicates are dropped.
        // For example, ["open", 2] with open ids {1, 2} gives IN (@pN, @pN+1).
        IEnumerable<int> ids = (value is JArray array ? array.ToList() : new List<JToken> { value })
            .SelectMany(t => t.Type != JTokenType.Integer ? Expand(t.ToString()) : new[] { t.Value<int>() })
            .Distinct()
            .ToList();
        // If expansion produces no ids the predicate is always false, so no rows match instead of
        // the SQL failing on an empty IN list.
        return ids.Any()
            ? dimension.ColumnSql + " IN (" + string.Join(", ", ids.Select(i => bag.Add(i))) + ")"
            : "1 = 0";
    }

    private static string From(QueryJoinPath path, QueryMeasureExpr? measureExpr, string where)
    {
        // The measure's extra join is appended only when it has text, so entries without one add
        // no blank join line.
        string measureJoin = measureExpr?.JoinSql is { Length: > 0 } m ? "\n" + m : string.Empty;
        return $"FROM {QueryRegistry.RootBindingSql(path.Root)}\n{path.JoinFromRootSql}{measureJoin}\n{where}";
    }

    private static string BuildFinishedSelect(QueryShape shape, QueryEntityEntry entry, QueryJoinPath path, QueryDimension? group, string? measureFn, QueryMeasureExpr? measureExpr, string where, int top, int skip, ParameterBag bag)
    {
        string from = From(path, measureExpr, where);
        // Distinct counts use the entity alias's Id, so rows repeated by one-to-many joins count
        // once.
        string id = entry.EntityAlias + ".Id";
        switch (shape)
        {
            case QueryShape.Scalar when measureFn == "count":
                return $"SELECT COUNT(DISTINCT {id}) AS value\n{from}";
            case QueryShape.Scalar:
                // The inner DISTINCT on (id, measure) removes join duplicates before aggregation;
                // rows is the number of these id-level rows.
                return $"SELECT {Aggregate(measureFn!, "d.m")} AS value, COUNT(*) AS [rows]\n" +
                       $"FROM (SELECT DISTINCT {id} AS id, {measureExpr!.Sql} AS m\n{from}) d";
            case QueryShape.Grouped:
                // A grouping without its own key expression uses its column, and a missing label
                // becomes NULL.
                string key = group!.GroupKeySql ?? group.ColumnSql;
                string label = group.GroupLabelSql ?? "NULL";
                // Grouped pages fetch top + 1 rows; with the default top of 50 this is FETCH NEXT
                // 51.
                string grouped = Page(bag, skip, top + 1);
                if (measureFn == "count")
                {
                    // The label joins the GROUP BY only when it exists, since a constant NULL
                    // label needs no grouping.
                    string groupByCount = group.GroupLabelSql != null ? key + ", " + group.GroupLabelSql : key;
                    // COUNT(*) OVER() is evaluated before OFFSET and FETCH, so __total is the
                    // number of groups before paging; ties on value are broken by groupKey so
                    // paging is stable.
                    return $"SELECT {key} AS groupKey, {label} AS groupLabel, COUNT(DISTINCT {id}) AS value, COUNT(DISTINCT {id}) AS [rows], COUNT(*) OVER() AS [__total]\n{from}\n" +
                           $"GROUP BY {groupByCount}\nORDER BY value DESC, groupKey\n{grouped}";
                }

                // For other functions each (id, key, label, measure) row is made distinct first,
                // so a joined duplicate cannot weight an entity twice within a group.
                return $"SELECT d.groupKey, d.groupLabel, {Aggregate(measureFn!, "d.m")} AS value, COUNT(*) AS [rows], COUNT(*) OVER() AS [__total]\n" +
                       $"FROM (SELECT DISTINCT {id} AS id, {key} AS groupKey, {label} AS groupLabel, {measureExpr!.Sql} AS m\n{from}) d\n" +
                       $"GROUP BY d.groupKey, d.groupLabel\nORDER BY value DESC, groupKey\n{grouped}";
            default:
                return ListingSelect(entry, path, where, bag, skip, top + 1, includeTotal: true);
        }
    }

    private static string BuildIdLevelSelect(QueryShape shape, QueryEntityEntry entry, QueryJoinPath path, QueryDimension? group, bool groupByWorkspace, QueryMeasureExpr? measureExpr, string where, int top, int skip, ParameterBag bag)
    {
        string from = From(path, measureExpr, where);
        string id = entry.EntityAlias + ".Id";
        switch (shape)
        {
            // Scalar and workspace-grouped unions need only ids; workspace grouping can be
            // restored from the batch's own workspace.
            case QueryShape.Scalar:
                return $"SELECT DISTINCT {id} AS id\n{from}";
            case QueryShape.Grouped when groupByWorkspace:
                return $"SELECT DISTINCT {id} AS id\n{from}";
            case QueryShape.Grouped:
                // Other grouped unions carry each id with its group key and label, so grouping
                // after the merge can count distinct ids per key.
                return $"SELECT DISTINCT {id} AS id, {group!.GroupKeySql ?? group.ColumnSql} AS groupKey, {group.GroupLabelSql ?? "NULL"} AS groupLabel\n{from}";
            default:
                // Over-request: union dedup shifts the displayed window, so take skip + top + 1.
                return ListingSelect(entry, path, where, bag, 0, skip + top + 1, includeTotal: false);
        }
    }

    // Exactly one row per entity id, even across several non-unique join paths and owned references.
    // The paging applies after dedup: only the first row per entity id (rn = 1) is kept.
    private static string ListingSelect(QueryEntityEntry entry, QueryJoinPath path, string where, ParameterBag bag, int skip, int take, bool includeTotal)
    {
        // The paging parameters are added before any field tokens, so for a fresh bag they are
        // always @p0 and @p1.
        string pageBinding = Page(bag, skip, take);
        var tokenBindings = new Dictionary<string, string>();
        // JSON fields are left out of the inner numbered query and are added only in the outer
        // wrapper.
        List<QueryField> scalarFields = entry.Fields.Where(f => !f.Json).ToList();
        string projection = string.Join(", ", scalarFields.Select(f => BindTextTokens(f.ColumnSql, bag, tokenBindings) + " AS [" + f.Name + "]"));
        QueryDimension? time = PrimaryTime(entry);
        // Without a time dimension the listing sorts by entity id.
        string sortSql = time?.ColumnSql ?? entry.EntityAlias + ".Id";
        string direction = entry.ListingAscending ? "ASC" : "DESC";
        // The base row alias is the entity's own alias (its Id column); deduping on it collapses a many-to-one
        // join back to one row per entity.
        string idOrder = entry.EntityAlias + ".Id";
        // __total is computed after the rn = 1 filter, so it counts distinct entities before
        // paging; union batches leave it out.
        string totalColumn = includeTotal ? ", COUNT(*) OVER() AS [__total]" : string.Empty;
        // Rows are numbered per entity id in the same sort order as the listing, so the kept row
        // is the one that sorts first for that entity.
        string listing = $"SELECT {string.Join(", ", scalarFields.Select(f => "[" + f.Name + "]"))}, [__sort]{totalColumn}\n" +
                         $"FROM (\n" +
                         $"  SELECT {projection}, {sortSql} AS [__sort], ROW_NUMBER() OVER (PARTITION BY {idOrder} ORDER BY {sortSql} {direction}) AS [__rn]\n" +
                         $"  FROM {QueryRegistry.RootBindingSql(path.Root)}\n  {path.JoinFromRootSql}\n  {where}\n" +
                         $") t\n" +
                         $"WHERE [__rn] = 1\nORDER BY [__sort] {direction}, [id]\n{pageBinding}";
        // With no JSON fields the deduplicated, paged listing is the whole statement.
        if (scalarFields.Count == entry.Fields.Count)
        {
            return listing;
        }

        // JSON field SQL runs in the outer query over only the paged rows; scalar fields are read
        // back from the inner result by name.
        string jsonProjection = string.Join(", ", entry.Fields.Select(f =>
            f.Json
                ? BindTextTokens(f.ColumnSql, bag, tokenBindings) + " AS [" + f.Name + "]"
                : "p.[" + f.Name + "]"));
        // CROSS APPLY exposes the paged row's id under the entity alias, so JSON field SQL that
        // refers to alias.Id points at the current paged row.
        return $"SELECT {jsonProjection}, p.[__sort]{(includeTotal ? ", p.[__total]" : string.Empty)}\n" +
               $"FROM (\n{listing}\n) p\n" +
               $"CROSS APPLY (SELECT p.[id] AS Id) {entry.EntityAlias}\n" +
               $"ORDER BY p.[__sort] {direction}, p.[id]";
    }

    /// <summary>
    /// Binds the registry's text tokens — the same literal may occur several times in one arm's SQL,
    /// so each distinct literal binds exactly once.
    /// </summary>
    private static string BindTextTokens(string sql, ParameterBag bag, Dictionary<string, string> bound)
    {
        // Each registry token found in the SQL is replaced by a parameter name and its text is
        // bound as that parameter's value.
        foreach ((string token, string text) in QueryRegistry.TextTokens)
        {
            if (!sql.Contains(token, StringComparison.Ordinal))
            {
                continue;
            }

            // The shared dictionary lets a token found again, in this call or a later one with the
            // same dictionary, reuse its first parameter instead of adding a duplicate.
            if (!bound.TryGetValue(token, out string? parameter))
            {
                parameter = bag.Add(text);
                bound[token] = parameter;
            }

            sql = sql.Replace(token, parameter, StringComparison.Ordinal);
        }

        return sql;
    }

    /// <summary>
    /// Avg casts to float because SQL Server's AVG over integers truncates: values 1 and 2 would
    /// give 1 rather than 1.5. Count never reaches this method, and any other name throws.
    /// </summary>
    private static string Aggregate(string fn, string sql) => fn switch
    {
        "avg" => $"AVG(CAST({sql} AS float))",
        "min" => $"MIN({sql})",
        "max" => $"MAX({sql})",
        _ => throw new ArgumentOutOfRangeException(nameof(fn), fn, "Unknown aggregate."),
    };

    /// <summary>
    /// Both skip and take are bound as parameters; skip is added first.
    /// </summary>
    private static string Page(ParameterBag bag, int skip, int take) => $"OFFSET {bag.Add(skip)} ROWS FETCH NEXT {bag.Add(take)} ROWS ONLY";

    /// <summary>The entity's primary time dimension — the filter, sort and window column.</summary>
    public static QueryDimension? PrimaryTime(QueryEntityEntry entry) =>
        entry.Dimensions.FirstOrDefault(d => d.Kind == QueryDimensionKind.Time);

    /// <summary>
    /// Names match without regard to case; First throws when the entry has no dimension with that
    /// name.
    /// </summary>
    private static QueryDimension Dimension(QueryEntityEntry entry, string name) =>
        entry.Dimensions.First(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Like Dimension, this throws when the entry has no measure with that name.
    /// </summary>
    private static QueryMeasureExpr Measure(QueryEntityEntry entry, string name) =>
        entry.Measures.First(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Collects parameter values, yielding the named placeholder for generated SQL.</summary>
    private sealed class ParameterBag
    {
        /// <summary>
        /// Values exposes the live dictionary, so it reflects every parameter added afterwards.
        /// </summary>
        public IReadOnlyDictionary<string, object?> Values => _values;

        public string Add(object? value)
        {
            // Names come from the current count and entries are never removed, so each Add yields
            // a new placeholder: @p0, @p1 and so on.
            string name = $"@p{_values.Count}";
            _values[name] = value;
            return name;
        }

        private readonly Dictionary<string, object?> _values = new();
    }
}
