namespace Attain.Module.AI.Core.Query;

/// <summary>A way to reach a security root from an entity: the joins written after the root's derived table q.</summary>
public sealed record QueryJoinPath(
    QuerySecurityRoot Root,
    string JoinFromRootSql,
    string? Notes = null);
