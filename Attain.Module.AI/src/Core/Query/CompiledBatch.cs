using Attain.Core.Contract.Utility;

namespace Attain.Module.AI.Core.Query
{
    /// <summary>
    /// One tenant's compiled SQL batch.
    /// </summary>
    public sealed record CompiledBatch(SecurityScopeRoot Root, int WorkspaceId, string Sql,
                                       IReadOnlyDictionary<string, object> Parameters);
}
