using Attain.Core.Contract.Utility;

namespace Attain.Module.AI.Core.Query;

/// <summary>
/// One unit of registry work: a read-only SQL batch with its parameters, bound to one workspace.
/// </summary>
public sealed record CompiledBatch(SecurityScopeRoot Root, int WorkspaceId, string Sql,
    IReadOnlyDictionary<string, object> Parameters);

/// <summary>
/// The SQL strategy: the batches to run plus the shaping of their combined result.
/// </summary>
public sealed record QueryPlan(QueryShape Shape, IReadOnlyList<CompiledBatch> Batches, bool IdLevel, string? MeasureFn,
    bool GroupByWorkspace, int Top, int Skip, IReadOnlyList<string> Notes);
