/*
 * Turns the row sets returned for a query plan's batches into one QueryOutcome. Assemble takes one
 * of two paths. A finished plan uses only the first row set, which the database has already paged
 * and totalled. An id-level plan merges every batch itself, removing duplicate ids, grouping,
 * sorting and paging in memory. TotalNeedsCount and CountIds support the id-level path when the
 * merged rows may not hold every match. LabelMissingUnit is a separate step that runs on an
 * assembled outcome.
 */
using Newtonsoft.Json.Linq;

namespace Attain.Module.AI.Core.Query;

/// <summary>
/// Merges a plan's batch results into one page: the limit-plus-one sentinel for "more available"
/// and the exact total.
/// </summary>
public static class QueryResultAssembler
{
    /// <summary>Throws <see cref="ArgumentNullException"/> when a parameter is null, and <see cref="ArgumentException"/> when <c>batchRows</c> doesn't pair one-to-one with the plan's batches.</summary>
    public static QueryOutcome Assemble(
        QueryPlan plan,
        IReadOnlyList<IReadOnlyList<IReadOnlyDictionary<string, object?>>> batchRows)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(batchRows);
        if (batchRows.Count != plan.Batches.Count)
        {
            throw new ArgumentException(
                $"Expected {plan.Batches.Count} row sets, got {batchRows.Count}.", nameof(batchRows));
        }
        // A finished plan reads only batchRows[0]; the other row sets are used only on the
        // id-level path.
        return plan.IdLevel ? AssembleIdLevel(plan, batchRows) : AssembleFinished(plan, batchRows[0]);
    }

    private static QueryOutcome AssembleFinished(
        QueryPlan plan, IReadOnlyList<IReadOnlyDictionary<string, object?>> rows)
    {
        switch (plan.Shape)
        {
            case QueryShape.Scalar:
                var first = rows.FirstOrDefault();
                var scalar = Normalize(first?["value"]);
                // The rows column is optional here. A null value counts as 0, and an absent column
                // leaves the rows field out of the item entirely.
                var count = first != null && first.TryGetValue("rows", out var rawRows)
                    ? Convert.ToInt32(rawRows ?? 0)
                    : (int?)null;
                object? scalarItem = count.HasValue
                    ? new { value = scalar, rows = count.Value }
                    : new { value = scalar };
                // A scalar answer is always one item with a total of 1 and no more rows.
                return new QueryOutcome(new[] { scalarItem }, 1, false);

            case QueryShape.Grouped:
                // The query fetches one row past the page. With Top 10 and 11 rows returned, 10
                // are kept and more is true.
                var (picked, more) = Sentinel(rows, plan.Top);
                var buckets = picked.Select(r => (object?)new QueryBucket(
                    r["groupKey"], r["groupLabel"]?.ToString(),
                    Normalize(r["value"]), Convert.ToInt32(r["rows"] ?? 0))).ToList();
                // CountAll is the exact group count (the count query's total).
                return new QueryOutcome(buckets, ExactTotal(rows), more);

            default: // Listing
                var (listed, l_more) = Sentinel(rows, plan.Top);
                var items = listed.Select(r => Project(r, plan.JsonFields)).ToList();
                return new QueryOutcome(items, ExactTotal(rows), l_more);
        }
    }

    private static QueryOutcome AssembleIdLevel(
        QueryPlan plan, IReadOnlyList<IReadOnlyList<IReadOnlyDictionary<string, object?>>> batchRows)
    {
        switch (plan.Shape)
        {
            case QueryShape.Scalar:
                return new QueryOutcome(new[] { (object?)new { value = CountIds(batchRows) } }, 1, false);

            case QueryShape.Grouped:
                // Tracks ids across all batches, so a record that appears in several batches
                // counts only in the group from the first batch that returned it.
                var seenGroup = new HashSet<long>();
                var groups = new Dictionary<string, (object? key, string? label, HashSet<long> ids)>();
                for (var b = 0; b < batchRows.Count; b++)
                {
                    var batch = plan.Batches[b];
                    foreach (var row in batchRows[b])
                    {
                        var rid = Convert.ToInt64(row["id"]);
                        if (!seenGroup.Add(rid)) { continue; }
                        object? groupKey;
                        string? groupLabel;
                        if (plan.GroupByWorkspace)
                        {
                            groupKey = batch.WorkspaceId;
                            // Only workspace 0 gets a label here; other workspaces get a null
                            // label and keep just their id as the key.
                            groupLabel = batch.WorkspaceId == 0 ? "production" : null;
                        }
                        else
                        {
                            groupKey = row["groupKey"];
                            groupLabel = row["groupLabel"]?.ToString();
                        }
                        // Groups are merged by the string form of their key, so keys that print
                        // the same share a bucket. A null key gets its own placeholder string.
                        var nk = (groupKey?.ToString()) ?? "(none)";
                        if (!groups.TryGetValue(nk, out var g)) { groups[nk] = g = (groupKey, groupLabel, new HashSet<long>()); }
                        g.ids.Add(rid);
                    }
                }
                // Both the value and the row count are the number of distinct ids in the group.
                // Buckets sort by that count, largest first, and ties sort by key text. For
                // example, counts 4, 9 and 4 with keys b, x and a give x(9), a(4), b(4).
                var buckets = groups.Values
                    .Select(g => new QueryBucket(g.key, g.label, g.ids.Count, g.ids.Count))
                    .OrderByDescending(b => b.rows).ThenBy(b => b.groupKey?.ToString())
                    .ToList();
                var groupPage = buckets.Skip(plan.Skip).Take(plan.Top).Cast<object?>().ToList();
                // The total is the number of buckets before paging. With 7 buckets, Skip 0 and Top
                // 5, more is true because 0 + 5 < 7.
                return new QueryOutcome(groupPage, buckets.Count, plan.Skip + groupPage.Count < buckets.Count);

            default: // Listing
                var lookup = new Dictionary<long, IReadOnlyDictionary<string, object?>>();
                foreach (var rows in batchRows)
                {
                    // When an id appears in several batches, TryAdd keeps the first batch's row.
                    foreach (var row in rows) { lookup.TryAdd(Convert.ToInt64(row["id"]), row); }
                }
                var ordered = plan.ListingAscending
                    ? lookup.Values.OrderBy(Sort)
                    : lookup.Values.OrderByDescending(Sort);
                // Sorting on id as a tiebreak keeps the order stable when sort keys are equal, so
                // page boundaries stay the same between requests.
                var page = ordered.ThenBy(r => Convert.ToInt64(r["id"])).ToList();
                var window = page.Skip(plan.Skip).Take(plan.Top).Select(r => Project(r, plan.JsonFields)).ToList();
                // page.Count is the number of distinct ids merged. It is exact only when
                // TotalNeedsCount is false.
                return new QueryOutcome(window, page.Count, plan.Skip + window.Count < page.Count);
        }
    }

    /// <summary>
    /// Whether an id-level listing needs the exact count query: when a batch filled past the
    /// page, the merged rows don't hold every match and their count isn't the total.
    /// </summary>
    public static bool TotalNeedsCount(
        QueryPlan plan, IReadOnlyList<IReadOnlyList<IReadOnlyDictionary<string, object?>>> batchRows)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(batchRows);
        // A batch holding at least Skip + Top + 1 rows may have been cut off by its limit. With
        // Skip 20 and Top 10, one batch returning 31 rows means the merged count can be short.
        return plan.IdLevel
            && plan.Shape == QueryShape.Listing
            && batchRows.Any(rows => rows.Count >= plan.Skip + plan.Top + 1);
    }

    /// <summary>The number of distinct record ids across all batches.</summary>
    public static int CountIds(IReadOnlyList<IReadOnlyList<IReadOnlyDictionary<string, object?>>> batchRows)
    {
        ArgumentNullException.ThrowIfNull(batchRows);
        var seen = new HashSet<long>();
        foreach (var rows in batchRows)
        {
            foreach (var row in rows) { seen.Add(Convert.ToInt64(row["id"])); }
        }
        return seen.Count;
    }

    /// <summary>
    /// The empty-group label rule: a bucket without group key and label on an org dimension
    /// reads as "No &lt;unit&gt;".
    /// </summary>
    public static QueryOutcome LabelMissingUnit(QueryOutcome outcome, QueryEntityEntry entry, string? groupBy)
    {
        if (groupBy == null) { return outcome; }
        var dim = entry.Dimensions.FirstOrDefault(d => string.Equals(d.Name, groupBy, StringComparison.OrdinalIgnoreCase));
        if (dim == null || dim.Kind != QueryDimensionKind.Org) { return outcome; }
        var label = "No " + dim.Name.ToLowerInvariant();
        // Only buckets whose key and label are both null are relabeled. Records and scalar items
        // pass through unchanged. Grouping by an org dimension named Team gives "No team".
        return outcome with { Items = outcome.Items.Select(item => item is QueryBucket b && b.groupKey == null && b.groupLabel == null ? b with { groupLabel = label } : item).ToList() };
    }

    private static (IReadOnlyList<IReadOnlyDictionary<string, object?>> rows, bool more) Sentinel(
        IReadOnlyList<IReadOnlyDictionary<string, object?>> rows, int top)
    {
        // When the row count does not exceed top, the original list is returned without copying.
        return rows.Count > top ? (rows.Take(top).ToList(), true) : (rows, false);
    }

    private static int ExactTotal(IReadOnlyList<IReadOnlyDictionary<string, object?>> rows)
    {
        // The total rides on the first row; no row means zero.
        return rows.Count == 0 ? 0 : Convert.ToInt32(rows[0]["__total"]);
    }

    private static object? Project(IReadOnlyDictionary<string, object?> row, IReadOnlyList<string>? jsonFields)
    {
        // The internal sort and total columns are removed. String fields listed in jsonFields are
        // parsed into JTokens so they come out as nested JSON rather than quoted text.
        return row.Where(kv => kv.Key is not ("__sort" or "__total"))
                  .ToDictionary(kv => kv.Key, kv => kv.Value is string s && jsonFields?.Contains(kv.Key) == true
                      ? JToken.Parse(s) : Normalize(kv.Value));
    }
    /// <summary>
    /// Math.Round rounds midpoints to even by default, so decimal 2.345 becomes 2.34. Integers and
    /// other types are returned unchanged.
    /// </summary>
    private static object? Normalize(object? value) => value switch
    {
        double d => Math.Round(d, 2),
        float f => Math.Round(f, 2),
        decimal m => Math.Round(m, 2),
        _ => value,
    };
    /// <summary>
    /// A row with no __sort column, or a value that is not IComparable, gets a null key. The
    /// default comparer places null keys before all others.
    /// </summary>
    private static IComparable? Sort(IReadOnlyDictionary<string, object?> r) => r.TryGetValue("__sort", out var s) ? s as IComparable : null;
}
