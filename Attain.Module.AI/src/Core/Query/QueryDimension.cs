namespace Attain.Module.AI.Core.Query;

/// <summary>
/// A dimension an entity may be filtered by and, when <paramref name="Groupable"/>, grouped by. The
/// optional SQL gives the group label, the on-behalf-of proxy column, the group key when it differs
/// from the column, and the status catalogue subject for status dimensions.
/// </summary>
public sealed record QueryDimension(
    string Name,
    QueryDimensionKind Kind,
    string ColumnSql,
    bool Groupable = false,
    string? GroupLabelSql = null,
    string? ProxyColumnSql = null,
    string? GroupKeySql = null,
    string? StatusSubject = null);
