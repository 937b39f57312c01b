/*
 * Sealed records hold a compiled query plan and the context it is compiled against; they compare
 * by value, but their list and dictionary members compare by reference.
 */
using Attain.Core.Contract.Utility;

namespace Attain.Module.AI.Core.Query;

/// <summary>
/// JsonFields defaults to null and ListingAscending to false when callers omit them.
/// </summary>
public sealed record QueryPlan(
    QueryShape Shape,
    IReadOnlyList<CompiledBatch> Batches,
    bool IdLevel,
    string? MeasureFn,
    bool GroupByWorkspace,
    int Top,
    int Skip,
    IReadOnlyList<string> Notes,
    IReadOnlyList<string>? JsonFields = null,
    bool ListingAscending = false);

/// <summary>
/// Both status keyword maps default to null, so readers must handle their absence.
/// </summary>
public sealed record QueryCompileContext(
    int CurrentAccountId,
    int CurrentIndividualId,
    IReadOnlyList<int> WorkspaceScope,
    QueryTimeWindow Window,
    IReadOnlyDictionary<SecurityScopeRoot, QueryStatusKeywordIds>? StatusKeywords = null,
    IReadOnlyDictionary<string, QueryStatusKeywordIds>? SubjectStatusKeywords = null);

/// <summary>Resolved Open / Closed keyword id pair.</summary>
public sealed record QueryStatusKeywordIds(IReadOnlyList<int> Open, IReadOnlyList<int> Closed);
