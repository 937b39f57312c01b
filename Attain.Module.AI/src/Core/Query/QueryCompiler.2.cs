/*
 * Turns a query request and an entity's registry entry into parameterized SQL batches, plus notes
 * on how to read the results. Compile picks the result shape from the measure and groupBy. It then
 * pairs each join path with a workspace: paths rooted at individuals run once, and
 * workspace-rooted paths run once per workspace in scope. For each pair it builds a WHERE clause
 * and a SELECT. With one batch the SELECT returns finished rows; with several, each returns
 * id-level rows for combining. Every batch gets its own ParameterBag, so parameter names restart
 * at @p0 in each batch's SQL.
 */
using System.Collections;
using System.Text;
using Attain.Core.Contract.Utility;
using Newtonsoft.Json.Linq;

namespace Attain.Module.AI.Core.Query;

public static class QueryCompiler
{
    /// <summary>
    /// Row count used when the request gives no Top; both the SQL paging and the returned QueryPlan
    /// use the resolved value.
    /// </summary>
    public const int DefaultTop = 50;

    public static QueryPlan Compile(QueryRecordsRequest request, QueryEntityEntry entry, QueryCompileContext context)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(entry);
        ArgumentNullException.ThrowIfNull(context);
        int top = request.Top ?? DefaultTop;
        int skip = request.Skip ?? 0;
        string measureFn = request.Measure?.Fn?.ToLowerInvariant();
        // A request with no measure is a listing; a measure with groupBy is grouped; a measure
        // without groupBy is a single scalar.
        QueryShape shape = measureFn == null ? QueryShape.Listing : (request.GroupBy == null ? QueryShape.Scalar : QueryShape.Grouped);
        QueryDimension groupDimension = request.GroupBy == null ? null : Dimension(entry, request.GroupBy);
        bool groupByWorkspace = groupDimension?.Kind == QueryDimensionKind.Workspace;
        // Count needs no measure expression because it counts distinct entity ids. avg, min and
        // max look up Measure.Of, which throws when the entry has no such measure.
        QueryMeasureExpr measureExpr = measureFn == null || (measureFn) == ("count") ? null : Measure(entry, request.Measure.Of);
        // Duplicate workspace ids are dropped so the same workspace is not queried twice. An empty
        // scope becomes workspace 0, so workspace-rooted paths still yield one batch.
        List<int> workspaces = context.WorkspaceScope.Distinct().ToList();
        if (workspaces.Count == 0)
            workspaces.Add(0);
        // Example: one Individuals path and one workspace path with scope {3, 5} give (p1, 0),
        // (p2, 3), (p2, 5), which is three batches and sets multiBatch.
        List<(QueryJoinPath, int)> targets = new List<(QueryJoinPath, int)>();
        using (IEnumerator<QueryJoinPath> enumerator = entry.Paths.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                QueryJoinPath current = enumerator.Current;
                if (current.Root == QuerySecurityRoot.Individuals)
                    targets.Add((current, 0));
                else
                    targets.AddRange(workspaces.Select(w => (current, w)));
            }
        }
        bool multiBatch = targets.Count > 1;
        // Id-level selects return only ids, optionally with group keys, and carry no measure
        // values. So across several batches only count can be derived, and any other aggregate is
        // rejected here before any SQL is built.
        if (multiBatch && measureFn != null && (measureFn) != ("count"))
        {
            throw new QueryCompileException("Measure '" + measureFn + "' is not supported on '" + entry.Entity + "' across several join paths or workspaces; use count, or narrow to one workspace.");
        }
        List<string> notes = new List<string>();
        if (context.Window != null)
            notes.Add(string.Format("time window: {0}, applied to '{1}'", context.Window.Description, PrimaryTime(entry)?.Name));
        QueryDimension orgCandidate;
        // The org dimension is the groupBy when it is of kind Org. Otherwise it is the first
        // filter on an Org dimension. A filter naming an unknown dimension throws in Dimension.
        if (groupDimension?.Kind != QueryDimensionKind.Org)
        {
            IReadOnlyList<QueryFilter> filters = request.Filters;
            orgCandidate = filters == null ? null : filters.Select(f => Dimension(entry, f.Dimension)).FirstOrDefault(d => d.Kind == QueryDimensionKind.Org);
        }
        else
            orgCandidate = groupDimension;
        QueryDimension orgDimension = orgCandidate;
        if (orgDimension != null)
        {
            notes.Add(entry.Entity == "achievements" ? orgDimension.Name + " derives from the owners' membership; a multi-owner achievement contributes once per owner " + orgDimension.Name : "a person in several " + orgDimension.Name + "s contributes once per " + orgDimension.Name);
            if (groupDimension?.Kind == QueryDimensionKind.Org)
                notes.Add("a null groupKey bucket = no " + orgDimension.Name + " assigned; organizations (COROrg) and departments (CORDepartment) are separate tables and tenants use one or the other as their unit — get_reference_data says which is populated here");
        }
        if (groupDimension?.Kind == QueryDimensionKind.Individual)
            notes.Add("buckets are people; a record with several " + groupDimension.Name + "s contributes once per person");
        if (groupDimension != null && groupDimension.Kind == QueryDimensionKind.Author && groupDimension.GroupKeySql != null)
            notes.Add("author buckets are people (individual ids; a note written through a proxy counts for the proxied person); a null groupKey = an account with no person record, labelled with its login, or Unknown when the label is null");
        if (shape == QueryShape.Listing && entry.Dimensions.Any(d => d.Kind == QueryDimensionKind.Author && d.ProxyColumnSql != null))
            notes.Add("a note saved through a proxy has the author '<saver> on behalf of <person>'; author filters and groups count it for that person");
        if (measureExpr?.Name == "daysToClosure")
            notes.Add("daysToClosure covers closed records only (never-closed rows are excluded)");
        if (measureExpr?.Name == "daysToEndDate")
            notes.Add("daysToEndDate excludes rows without an end date");
        if (multiBatch && (measureFn) == ("count"))
            notes.Add("count is over distinct entity ids across all join paths");
        IReadOnlyList<QueryFilter> filters1 = request.Filters;
        // Range filters add only this note; BuildWhere emits no SQL for them.
        QueryFilter queryFilter = filters1 == null ? null : filters1.FirstOrDefault(f => Dimension(entry, f.Dimension).Kind == QueryDimensionKind.Range);
        if (queryFilter != null)
            notes.Add(string.Format("range '{0}' applied to the security scope (the ownership range of the achievements)", queryFilter.Value));
        List<CompiledBatch> batches = new List<CompiledBatch>();
        foreach ((QueryJoinPath path, int workspace) in targets)
        {
            // The path's root selects which security root the batch runs under. It also selects
            // which status keyword ids StatusPredicate uses.
            SecurityScopeRoot root = path.Root == QuerySecurityRoot.Individuals ? SecurityScopeRoot.Individuals : SecurityScopeRoot.Workspace;
            ParameterBag bag = new ParameterBag();
            // The WHERE clause is rebuilt for each batch rather than shared, because its
            // parameters must land in this batch's own bag and status keywords depend on the root.
            string where = BuildWhere(request, entry, root, context, bag);
            string sql = multiBatch ? BuildIdLevelSelect(shape, entry, path, groupDimension, groupByWorkspace, measureExpr, where, top, skip, bag) : BuildFinishedSelect(shape, entry, path, groupDimension, measureFn, measureExpr, where, top, skip, bag);
            batches.Add(new CompiledBatch(root, workspace, sql, bag.Values));
        }
        return new QueryPlan(shape, batches, multiBatch, measureFn, groupByWorkspace, top, skip, notes);
    }

    private static string BuildWhere(QueryRecordsRequest request, QueryEntityEntry entry, SecurityScopeRoot root, QueryCompileContext context, ParameterBag bag)
    {
        // The neutral "1 = 1" lets every predicate be appended as " AND ...", including when there
        // are no filters.
        StringBuilder stringBuilder = new StringBuilder("WHERE 1 = 1");
        foreach (QueryFilter filter in request.Filters ?? Array.Empty<QueryFilter>())
        {
            QueryDimension dim = Dimension(entry, filter.Dimension);
            string op = filter.Op.ToLowerInvariant();
            switch (dim.Kind)
            {
                case QueryDimensionKind.Link:
                    // A Link dimension's ColumnSql is a boolean expression. "exists" uses it as
                    // is, and any other op wraps it in NOT.
                    stringBuilder.Append(op == "exists" ? " AND " + dim.ColumnSql : " AND NOT (" + dim.ColumnSql + ")");
                    continue;
                case QueryDimensionKind.Org:
                    if (op == "exists" || op == "notexists")
                    {
                        stringBuilder.Append(op == "exists" ? " AND " + dim.ColumnSql + " IS NOT NULL" : " AND " + dim.ColumnSql + " IS NULL");
                        continue;
                    }
                    // Org ops other than exists/notexists fall out of the switch to the generic
                    // integer equality or IN handling below.
                    break;
                case QueryDimensionKind.Time:
                    // "eq" on a date matches the whole day as a half-open range: midnight of that
                    // day up to midnight of the next day.
                    if (op == "eq")
                    {
                        DateTime dateTime = DateTime.Parse(filter.Value.ToString()).Date;
                        stringBuilder.Append($" AND {dim.ColumnSql} >= {bag.Add(dateTime)} AND {dim.ColumnSql} < {bag.Add(dateTime.AddDays(1))}");
                        continue;
                    }
                    // Any other op expects an object with optional "from" and "to". Both are
                    // truncated to dates, and "to" gets one day added so the whole end day is
                    // included. A missing or null bound adds no predicate.
                    JObject jobject = (JObject)filter.Value;
                    if (jobject["from"] is JToken jtoken1 && jtoken1.Type != JTokenType.Null)
                        stringBuilder.Append($" AND {dim.ColumnSql} >= {bag.Add(DateTime.Parse(jtoken1.ToString()).Date)}");
                    if (!(jobject["to"] is JToken jtoken2 && jtoken2.Type != JTokenType.Null))
                        continue;
                    stringBuilder.Append($" AND {dim.ColumnSql} < {bag.Add(DateTime.Parse(jtoken2.ToString()).Date.AddDays(1.0))}");
                    continue;
                case QueryDimensionKind.Author:
                    stringBuilder.Append(" AND ").Append(Negate(op, AuthorPredicate(dim, filter.Value, context.CurrentAccountId, context.CurrentIndividualId, bag)));
                    continue;
                case QueryDimensionKind.Individual:
                    stringBuilder.Append(" AND ").Append(Negate(op, IndividualPredicate(dim, filter.Value, context.CurrentIndividualId, bag)));
                    continue;
                case QueryDimensionKind.Status:
                    stringBuilder.Append(" AND ").Append(StatusPredicate(dim, op, filter.Value, root, context, bag));
                    continue;
                case QueryDimensionKind.Workspace:
                // Workspace and Range filters contribute nothing to the WHERE clause.
                case QueryDimensionKind.Range:
                    continue;
            }
            // "in" expects an array of integers. Every other op reaching this point compiles as
            // equality against a single integer value.
            if (op == "in")
            {
                IEnumerable<string> values = ((JArray)filter.Value).Select(t => bag.Add(t.Value<int>()));
                stringBuilder.Append($" AND {dim.ColumnSql} IN ({string.Join(", ", values)})");
            }
            else
                stringBuilder.Append($" AND {dim.ColumnSql} = {bag.Add(filter.Value.Value<int>())}");
        }
        // The context window applies to the first Time dimension as [From, ToExclusive). Entries
        // without a Time dimension get no window predicate, although Compile still adds the window
        // note.
        if (context.Window != null)
        {
            QueryDimension dimension = PrimaryTime(entry);
            if (dimension != null)
                stringBuilder.Append($" AND {dimension.ColumnSql} >= {bag.Add(context.Window.From)} AND {dimension.ColumnSql} < {bag.Add(context.Window.ToExclusive)}");
        }
        return stringBuilder.ToString();
    }

    private static string Negate(string op, string predicate)
    {
        // Only "ne" and "notin" invert the predicate. "eq", "in" and any other op leave it
        // unchanged.
        return !(op == "ne" || op == "notin") ? predicate : "NOT (" + predicate + ")";
    }

    private static string AuthorPredicate(QueryDimension dimension, JToken value, int currentAccountId, int currentIndividualId, ParameterBag bag)
    {
        // A single value is wrapped in an array, so scalar and list filters share one path. The
        // string "me" (any case) means the current user; other tokens must be integer individual
        // ids.
        List<JToken> tokens = ((value as JArray) ?? new JArray(value)).ToList();
        List<string> conditions = new List<string>();
        List<string> individualParams = new List<string>();
        if (tokens.Any(IsMe))
            conditions.Add(dimension.ColumnSql + " = " + bag.Add(currentAccountId));
        List<object> individualIds = tokens.Where(t => !IsMe(t)).Select(t => (object)t.Value<int>()).ToList();
        if (individualIds.Count > 0)
        {
            individualParams.AddRange(individualIds.Select(bag.Add));
            conditions.Add(dimension.ColumnSql + " IN (SELECT acc.Id FROM CORAccount acc WHERE acc.IndId IN (" + string.Join(", ", individualParams) + "))");
        }
        string accountCondition = conditions.Count == 1 ? conditions[0] : "(" + string.Join(" OR ", conditions) + ")";
        string proxyColumnSql = dimension.ProxyColumnSql;
        if (proxyColumnSql == null)
            return accountCondition;
        // Example: ["me", 12] binds @p0 = account id and @p1 = 12, and adds @p2 = current
        // individual id. Rows without a proxy match "author = @p0 OR author IN (accounts of @p1)";
        // proxied rows match "proxy IN (@p1, @p2)". A copy of the list is made so individualParams
        // stays unchanged.
        List<string> proxyParams = !tokens.Any(IsMe) ? individualParams : new List<string>(individualParams)
        {
            bag.Add(currentIndividualId)
        };
        string proxyCondition = proxyParams.Count == 1 ? proxyColumnSql + " = " + proxyParams[0] : proxyColumnSql + " IN (" + string.Join(", ", proxyParams) + ")";
        // A row with a proxy is judged only by the proxied person and never by its saving account.
        // A row without one is judged only by the account.
        return $"(({proxyColumnSql} IS NULL AND {accountCondition}) OR ({proxyColumnSql} IS NOT NULL AND {proxyCondition}))";

        static bool IsMe(JToken t) => t.Type == JTokenType.String && string.Equals(t.ToString(), "me", StringComparison.OrdinalIgnoreCase);
    }

    private static string IndividualPredicate(QueryDimension dimension, JToken value, int currentIndividualId, ParameterBag bag)
    {
        List<JToken> list = ((value as JArray) ?? new JArray(value)).ToList();
        // "me" becomes the current individual id before de-duplication. So ["me", 7], when the
        // current individual is 7, compiles to a single equality.
        List<int> source = list.Select(t => IsMe(t) ? currentIndividualId : t.Value<int>()).Distinct().ToList();
        return source.Count == 1 ? dimension.ColumnSql + " = " + bag.Add(source[0]) : dimension.ColumnSql + " IN (" + string.Join(", ", source.Select(i => bag.Add(i))) + ")";

        static bool IsMe(JToken t) => t.Type == JTokenType.String && string.Equals(t.ToString(), "me", StringComparison.OrdinalIgnoreCase);
    }

    private static string StatusPredicate(QueryDimension dimension, string op, JToken value, SecurityScopeRoot root, QueryCompileContext context, ParameterBag bag)
    {
        // A single integer under "eq" is compared directly; every other form goes through the IN
        // list.
        if (op == "eq" && value.Type == JTokenType.Integer)
            return dimension.ColumnSql + " = " + bag.Add(value.Value<int>());
        // Integer tokens are status ids. Any other token is a keyword, expanded to the root's open
        // or closed id set.
        List<int> ints = ((value as JArray) ?? new JArray(value)).SelectMany(t => t.Type == JTokenType.Integer ? (IEnumerable<int>)new int[1]
        {
            t.Value<int>()
        } : Keyword(t.ToString())).Distinct().ToList();
        // If no ids remain (for example, an empty keyword set), the predicate "1 = 0" matches no
        // rows.
        return ints.Count != 0 ? dimension.ColumnSql + " IN (" + string.Join(", ", ints.Select(i => bag.Add(i))) + ")" : "1 = 0";

        IReadOnlyList<int> Keyword(string keyword)
        {
            QueryStatusKeywordIds queryStatusKeywordIds = default;
            // Keyword expansion throws when the context has no keyword ids for this batch's root.
            if (context.StatusKeywords?.TryGetValue(root, out queryStatusKeywordIds) != true)
                throw new InvalidOperationException($"Status keywords are not resolved for the {root} root; the tool must supply them in the compile context.");
            // Words listed in OpenStatusKeywords, compared without case, map to the open ids.
            // Every other word, including unrecognized ones, maps to the closed ids.
            return QueryRequestValidator.OpenStatusKeywords.Contains(keyword, StringComparer.OrdinalIgnoreCase) ? queryStatusKeywordIds.Open : queryStatusKeywordIds.Closed;
        }
    }

    private static string From(QueryJoinPath path, QueryMeasureExpr measureExpr, string where)
    {
        string joinSql = measureExpr?.JoinSql;
        // The measure's join is emitted only when it is non-empty, between the path joins and the
        // WHERE clause.
        string empty = joinSql != null && joinSql.Length > 0 ? "\n" + joinSql : string.Empty;
        return $"FROM {QueryRegistry.RootBindingSql(path.Root)}\n{path.JoinFromRootSql}{empty}\n{where}";
    }

    private static string BuildFinishedSelect(QueryShape shape, QueryEntityEntry entry, QueryJoinPath path, QueryDimension group, string measureFn, QueryMeasureExpr measureExpr, string where, int top, int skip, ParameterBag bag)
    {
        string fromSql = From(path, measureExpr, where);
        string idSql = entry.EntityAlias + ".Id";
        switch (shape)
        {
            case QueryShape.Scalar:
                // Scalar non-count aggregates also report the distinct entity count as [rows].
                return measureFn == "count" ? "SELECT COUNT(DISTINCT " + idSql + ") AS value\n" + fromSql : $"SELECT {Aggregate(measureFn, measureExpr)} AS value, COUNT(DISTINCT {idSql}) AS [rows]\n{fromSql}";
            case QueryShape.Grouped:
                // Groups use GroupKeySql when present, else the raw column. The label joins the
                // GROUP BY only when it exists; otherwise the label is a NULL literal.
                string keySql = group.GroupKeySql ?? group.ColumnSql;
                string labelSql = group.GroupLabelSql ?? "NULL";
                string valueSql = measureFn == "count" ? $"COUNT(DISTINCT {idSql})" : Aggregate(measureFn, measureExpr);
                string groupBySql = group.GroupLabelSql != null ? keySql + ", " + group.GroupLabelSql : keySql;
                // [__total] is computed after grouping and before paging, so it counts all groups.
                // Ordering by value and then groupKey gives a fixed order for OFFSET paging. One
                // row beyond top is fetched.
                return $"SELECT {keySql} AS groupKey, {labelSql} AS groupLabel, {valueSql} AS value, COUNT(DISTINCT {idSql}) AS [rows], COUNT(*) OVER() AS [__total]\n{fromSql}\n" + $"GROUP BY {groupBySql}\nORDER BY value DESC, groupKey\n{Page(bag, skip, top + 1)}";
            default:
                return ListingSelect(entry, path, where, bag, skip, top + 1, includeTotal: true);
        }
    }

    private static string BuildIdLevelSelect(QueryShape shape, QueryEntityEntry entry, QueryJoinPath path, QueryDimension group, bool groupByWorkspace, QueryMeasureExpr measureExpr, string where, int top, int skip, ParameterBag bag)
    {
        string fromSql = From(path, measureExpr, where);
        string idSql = entry.EntityAlias + ".Id";
        switch (shape)
        {
            case QueryShape.Scalar:
                // Scalar batches return only distinct ids, for counting once batches are combined.
                return "SELECT DISTINCT " + idSql + " AS id\n" + fromSql;
            case QueryShape.Grouped:
                // When grouping by workspace, no key column is emitted; the batch's own workspace,
                // stored in CompiledBatch, serves as its group.
                return groupByWorkspace ? "SELECT DISTINCT " + idSql + " AS id\n" + fromSql : $"SELECT DISTINCT {idSql} AS id, {group.GroupKeySql ?? group.ColumnSql} AS groupKey, {group.GroupLabelSql ?? "NULL"} AS groupLabel\n{fromSql}";
            default:
                // Paging is not applied per batch. Each batch returns its first skip + top + 1
                // rows; for example, skip 20 and top 10 give OFFSET 0, FETCH 31.
                return ListingSelect(entry, path, where, bag, 0, skip + top + 1, includeTotal: false);
        }
    }

    private static string ListingSelect(QueryEntityEntry entry, QueryJoinPath path, string where, ParameterBag bag, int skip, int take, bool includeTotal)
    {
        // The paging parameters are added first, so they take the lowest parameter numbers in the
        // bag.
        string pageSql = Page(bag, skip, take);
        // Shared across all fields, so a text token that appears in several columns binds one
        // parameter.
        Dictionary<string, string> bound = new Dictionary<string, string>();
        string commaList = string.Join(", ", entry.Fields.Select(f => BindTextTokens(f.ColumnSql, bag, bound) + " AS [" + f.Name + "]"));
        string sortSql = PrimaryTime(entry)?.ColumnSql ?? entry.EntityAlias + ".Id";
        string idSql = entry.EntityAlias + ".Id";
        string fieldNames = string.Join(", ", entry.Fields.Select(f => "[" + f.Name + "]"));
        string totalSql = includeTotal ? ", COUNT(*) OVER() AS [__total]" : string.Empty;
        // Joins can repeat an entity. ROW_NUMBER per entity id keeps only its newest row by the
        // sort key. The outer ORDER BY uses [id], which requires entry.Fields to contain a field
        // named id.
        return $"SELECT {fieldNames}, [__sort]{totalSql}\nFROM (\n" + $"  SELECT {commaList}, {sortSql} AS [__sort], ROW_NUMBER() OVER (PARTITION BY {idSql} ORDER BY {sortSql} DESC) AS [__rn]\n" + $"  FROM {QueryRegistry.RootBindingSql(path.Root)}\n  {path.JoinFromRootSql}\n  {where}\n) t\n" + $"WHERE [__rn] = 1\nORDER BY [__sort] DESC, [id]\n{pageSql}";
    }

    private static string BindTextTokens(string sql, ParameterBag bag, Dictionary<string, string> bound)
    {
        // Each registry text token found in the SQL is replaced, by ordinal match, with a
        // parameter holding its text. Repeat uses reuse the first parameter name.
        foreach (KeyValuePair<string, string> keyValuePair in QueryRegistry.TextTokens)
        {
            keyValuePair.Deconstruct(out string key, out string text);
            if (sql.Contains(key, StringComparison.Ordinal))
            {
                if (!bound.TryGetValue(key, out string str))
                {
                    str = bag.Add(text);
                    bound[key] = str;
                }
                sql = sql.Replace(key, str, StringComparison.Ordinal);
            }
        }
        return sql;
    }

    private static string Aggregate(string fn, QueryMeasureExpr expr)
    {
        return fn switch
        {
            "avg" => "AVG(CAST(" + expr.Sql + " AS float))",
            "min" => "MIN(" + expr.Sql + ")",
            "max" => "MAX(" + expr.Sql + ")",
            _ => throw new ArgumentOutOfRangeException(nameof(fn), fn, "Unknown aggregate.")
        };
    }

    private static string Page(ParameterBag bag, int skip, int take)
    {
        // Skip and take are bound as parameters. Both callers place this after an ORDER BY, which
        // OFFSET/FETCH requires.
        return $"OFFSET {bag.Add(skip)} ROWS FETCH NEXT {bag.Add(take)} ROWS ONLY";
    }

    public static QueryDimension PrimaryTime(QueryEntityEntry entry)
    {
        // The first Time dimension in registry order is the primary one, so reordering Dimensions
        // changes which column windows and listing sorts use.
        return entry.Dimensions.FirstOrDefault(d => d.Kind == QueryDimensionKind.Time);
    }

    private static QueryDimension Dimension(QueryEntityEntry entry, string name)
    {
        // Names match without case. An unknown name throws InvalidOperationException from First.
        return entry.Dimensions.First(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    private static QueryMeasureExpr Measure(QueryEntityEntry entry, string name)
    {
        return entry.Measures.First(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    private sealed class ParameterBag
    {
        private readonly Dictionary<string, object> _values = new();

        public IReadOnlyDictionary<string, object> Values => _values;

        public string Add(object value)
        {
            string name = $"@p{_values.Count}";
            _values[name] = value;
            return name;
        }
    }
}
