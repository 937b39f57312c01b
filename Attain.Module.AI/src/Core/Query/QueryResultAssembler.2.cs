/*
 * Turns the row sets returned for a QueryPlan's batches into one QueryOutcome holding a page of
 * items, a total and a more-available flag. Assemble checks that there is one row set per batch,
 * then picks a path. For plans that are not id-level, only the first row set is used, because the
 * statement already shaped, paged and counted it. For id-level plans, every row set is merged on
 * "id" and then counted, grouped or sorted and paged in memory with Skip and Top. Project and
 * Normalize strip internal keys and round fractional values on every path that emits rows.
 */
using Attain.Contract.Models;

namespace Attain.Module.AI.Core.Query;

/// <summary>
/// One group in a grouped result. On the id-level path, value and rows both hold the group's
/// distinct id count.
/// </summary>
public sealed record QueryBucket(object? groupKey, string? groupLabel, object? value, int rows);

/// <summary>
/// Items is the current page only; CountAll counts across all pages.
/// </summary>
public sealed record QueryOutcome(IReadOnlyList<object?> Items, int CountAll, bool MoreAvailable);

/// <summary>
/// Reassembles locally executed <see cref="QueryPlan"/> batch rows into the final result: dedup by id at id level,
/// then <c>skip</c> and <c>top</c> paging with an exact total, unique-id grouped counts or a scalar row.
/// </summary>
public static class QueryResultAssembler
{
    public static QueryOutcome Assemble(QueryPlan plan, IReadOnlyList<IReadOnlyList<IReadOnlyDictionary<string, object?>>> batchRows)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(batchRows);
        // Row sets are matched to batches by index, so the id-level grouping can read
        // plan.Batches[i] for batchRows[i].
        if (batchRows.Count != plan.Batches.Count)
        {
            throw new ArgumentException($"Expected {plan.Batches.Count} row sets, got {batchRows.Count}.", nameof(batchRows));
        }

        return !plan.IdLevel ? AssembleFinished(plan, batchRows[0]) : AssembleIdLevel(plan, batchRows);
    }

    private static QueryOutcome AssembleFinished(QueryPlan plan, IReadOnlyList<IReadOnlyDictionary<string, object?>> rows)
    {
        return plan.Shape switch
        {
            QueryShape.Scalar => AssembleScalar(rows),

            QueryShape.Grouped => AssembleGrouped(plan, rows),

            _ => AssembleListing(plan, rows),
        };
    }

    // The first row's "value", with its "rows" count when the statement returned one.
    private static QueryOutcome AssembleScalar(IReadOnlyList<IReadOnlyDictionary<string, object?>> rows)
    {
        IReadOnlyDictionary<string, object?>? first = rows.FirstOrDefault();
        object? value = Normalize(first?["value"]);
        // When the first row has a "rows" column, the item gains a rows property; a null count
        // becomes 0. For example, {value=3.14159, rows=7} gives {value=3.14, rows=7}. With no rows
        // at all, the result is {value=null}.
        int? count = first is not null && first.TryGetValue("rows", out var rowCount) ? Convert.ToInt32(rowCount ?? 0) : null;
        object item = count is int n ? new { value, rows = n } : new { value };
        return new QueryOutcome([item], 1, false);
    }

    // Rows already grouped by the statement: "groupKey", "groupLabel", "value" and "rows", with the total in "__total".
    private static QueryOutcome AssembleGrouped(QueryPlan plan, IReadOnlyList<IReadOnlyDictionary<string, object?>> rows)
    {
        (IReadOnlyList<IReadOnlyDictionary<string, object?>> page, bool moreAvailable) = Sentinel(rows, plan.Top);
        // Sentinel cuts the page to Top rows when more than Top came back. The total comes from
        // "__total", not from the page length.
        return new QueryOutcome(
            page.Select(r => (object?)new QueryBucket(r["groupKey"], r["groupLabel"]?.ToString(), Normalize(r["value"]), Convert.ToInt32(r["rows"] ?? 0))).ToList(),
            ExactTotal(rows),
            moreAvailable);
    }

    private static QueryOutcome AssembleListing(QueryPlan plan, IReadOnlyList<IReadOnlyDictionary<string, object?>> rows)
    {
        (IReadOnlyList<IReadOnlyDictionary<string, object?>> page, bool moreAvailable) = Sentinel(rows, plan.Top);
        return new QueryOutcome(page.Select(Project).ToList(), ExactTotal(rows), moreAvailable);
    }

    // Id-level rows carry every record id as "id". Batches may carry the same id more than once, so counts are
    // taken over the distinct ids, not summed.
    private static QueryOutcome AssembleIdLevel(QueryPlan plan, IReadOnlyList<IReadOnlyList<IReadOnlyDictionary<string, object?>>> batchRows)
    {
        switch (plan.Shape)
        {
            case QueryShape.Scalar:
                return new QueryOutcome([new { value = CountIds(batchRows) }], 1, false);

            case QueryShape.Grouped:
            {
                // Each id counts in one group only: the first batch and row that bring it. If id 5
                // arrives in the workspace-0 batch and again in the workspace-3 batch, only the
                // workspace-0 group counts it.
                var distinctIds = new HashSet<long>();
                var groups = new Dictionary<string, (object? Key, string? Label, HashSet<long> Ids)>();
                for (int i = 0; i < batchRows.Count; i++)
                {
                    CompiledBatch batch = plan.Batches[i];
                    foreach (var row in batchRows[i])
                    {
                        long id = Convert.ToInt64(row["id"]);
                        if (!distinctIds.Add(id))
                            continue;

                        object? key;
                        string? label;
                        if (plan.GroupByWorkspace)
                        {
                            key = batch.WorkspaceId;
                            // When grouping by workspace, the key is the batch's workspace, and
                            // only workspace 0 gets a label.
                            label = batch.WorkspaceId == 0 ? "production" : null;
                        }
                        else
                        {
                            key = row["groupKey"];
                            label = row["groupLabel"]?.ToString();
                        }

                        // Groups are merged on the key's string form, and a null key shares the
                        // "(none)" bucket.
                        string bucketKey = key?.ToString() ?? "(none)";
                        if (!groups.TryGetValue(bucketKey, out var bucket))
                            groups[bucketKey] = bucket = (key, label, new HashSet<long>());

                        bucket.Ids.Add(id);
                    }
                }

                // Groups are sorted by size descending, with ties broken by key text, so the order
                // of pages is repeatable. With Skip 10, Top 5 and 12 groups, the page holds 2
                // groups and MoreAvailable is false, because 10 + 2 is not less than 12.
                var all = groups.Values.Select(g => new QueryBucket(g.Key, g.Label, (object)g.Ids.Count, g.Ids.Count))
                    .OrderByDescending(b => b.rows)
                    .ThenBy(b => b.groupKey?.ToString())
                    .ToList();
                var page = all.Skip(plan.Skip).Take(plan.Top).Cast<object?>().ToList();
                return new QueryOutcome(page, all.Count, plan.Skip + page.Count < all.Count);
            }

            default:
            {
                // The first row seen for an id is kept; rows are ordered by "__sort" descending, then by id.
                var merged = new Dictionary<long, IReadOnlyDictionary<string, object?>>();
                foreach (var rows in batchRows)
                    foreach (var row in rows)
                        merged.TryAdd(Convert.ToInt64(row["id"]), row);

                // A row without "__sort", or whose value is not IComparable, sorts with a null
                // key, which the default comparer ranks below every value, so such rows come last.
                var ordered = merged.Values
                    .OrderByDescending(r => r.TryGetValue("__sort", out var sort) ? sort as IComparable : null)
                    .ThenBy(r => Convert.ToInt64(r["id"]))
                    .ToList();
                var page = ordered.Skip(plan.Skip).Take(plan.Top).Select(Project).Cast<object?>().ToList();
                return new QueryOutcome(page, ordered.Count, plan.Skip + page.Count < ordered.Count);
            }
        }
    }

    // True only for id-level listings where some batch fetched more rows than the requested page.
    public static bool TotalNeedsCount(QueryPlan plan, IReadOnlyList<IReadOnlyList<IReadOnlyDictionary<string, object?>>> batchRows)
    {
        ArgumentNullException.ThrowIfNull(plan);
        ArgumentNullException.ThrowIfNull(batchRows);
        // With Skip 0 and Top 20, any batch returning 21 or more rows makes this true.
        return plan.IdLevel && plan.Shape == QueryShape.Listing && batchRows.Any(rows => rows.Count >= plan.Skip + plan.Top + 1);
    }

    // Rows are merged on the unique record id — never add per-batch totals, which double-counts ids
    // matched by more than one batch.
    public static int CountIds(IReadOnlyList<IReadOnlyList<IReadOnlyDictionary<string, object?>>> batchRows)
    {
        ArgumentNullException.ThrowIfNull(batchRows);
        // Given batches with ids {1,2} and {2,3}, this returns 3, not 4.
        var ids = new HashSet<long>();
        foreach (var rows in batchRows)
            foreach (var row in rows)
                ids.Add(Convert.ToInt64(row["id"]));

        return ids.Count;
    }

    private static (IReadOnlyList<IReadOnlyDictionary<string, object?>> Rows, bool MoreAvailable) Sentinel(IReadOnlyList<IReadOnlyDictionary<string, object?>> rows, int top)
    {
        // With top 10, 11 rows give the first 10 and true, while 10 rows return the same list and
        // false.
        return rows.Count > top ? ((IReadOnlyList<IReadOnlyDictionary<string, object?>>)rows.Take(top).ToList(), true) : (rows, false);
    }

    private static int ExactTotal(IReadOnlyList<IReadOnlyDictionary<string, object?>> rows)
    {
        // The total is read from the first row, and an empty set gives 0 without reading
        // "__total".
        return rows.Count == 0 ? 0 : Convert.ToInt32(rows[0]["__total"]);
    }

    private static object Project(IReadOnlyDictionary<string, object?> row)
    {
        // The row is copied into a new dictionary without the internal sort and total columns, and
        // each value is rounded.
        return row.Where(kv => kv.Key is not ("__sort" or "__total")).ToDictionary(kv => kv.Key, kv => Normalize(kv.Value));
    }

    private static object? Normalize(object? value)
    {
        // Math.Round uses banker's rounding here, so 2.345m becomes 2.34. A float is widened to
        // double before rounding, and other types pass through unchanged.
        return value switch
        {
            double d => Math.Round(d, 2),
            float f => Math.Round(f, 2),
            decimal m => Math.Round(m, 2),
            _ => value,
        };
    }
}
