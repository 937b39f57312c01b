namespace Attain.Module.AI.Core.Query;

/// <summary>
/// One entity's query vocabulary: its name, the join paths that bind it to a security root,
/// the alias of its main table, and the dimensions, fields and measures the agent may use.
/// </summary>
public sealed record QueryEntityEntry(
    string Entity,
    IReadOnlyList<QueryJoinPath> Paths,
    string EntityAlias,
    IReadOnlyList<QueryDimension> Dimensions,
    IReadOnlyList<QueryField> Fields,
    IReadOnlyList<QueryMeasureExpr> Measures,
    bool ListingAscending = false);
