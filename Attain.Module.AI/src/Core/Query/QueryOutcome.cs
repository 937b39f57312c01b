namespace Attain.Module.AI.Core.Query;

/// <summary>
/// One group from a grouped query: the raw group key, its display label, the aggregate, and the
/// row count behind it.
/// </summary>
public sealed record QueryBucket(object? groupKey, string? groupLabel, object? value, int rows);

/// <summary>
/// The engine's answer shape: items in the payload's <c>items</c> position (records, buckets, or
/// a scalar), the exact total, and whether more rows exist past the page.
/// </summary>
public sealed record QueryOutcome(IReadOnlyList<object?> Items, int CountAll, bool MoreAvailable);
