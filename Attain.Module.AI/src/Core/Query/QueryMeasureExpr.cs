namespace Attain.Module.AI.Core.Query;

/// <summary>An authored aggregate measure: its SQL, a note for the model and any join it needs.</summary>
public sealed record QueryMeasureExpr(
    string Name,
    string Sql,
    string? Notes = null,
    string? JoinSql = null);
