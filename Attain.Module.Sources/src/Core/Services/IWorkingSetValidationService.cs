using Attain.Core.Contract;
using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.Sources.Core.Services;

/// <summary>
/// Business-logic service for validating working set sizes, feasibility, and results.
/// Wraps the storage utility service with resource budget evaluation and guardrails.
/// </summary>
public interface IWorkingSetValidationService : ISourcesCoreUtilityService, IServiceWithCache
{
    /// <summary>
    /// Validates whether an assembly request's proposed sources are feasible
    /// within the available token budget. Checks per-source chunk counts and
    /// cumulative token estimates against guardrails.
    /// </summary>
    Task<AssemblyRequestValidationResult> ValidateAssemblyRequestAsync(
        IReadOnlyCollection<int> sourceIds,
        int tokenBudget,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the current working set limits configuration.
    /// </summary>
    Task<WorkingSetLimitsModel> GetWorkingSetLimitsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Validates a working set against configured limits, returning detailed validation results.
    /// </summary>
    Task<WorkingSetValidationResultModel> ValidateWorkingSetSizeAsync(
        int recordCount, 
        int sourceCount, 
        int totalChars,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Applies parameter overrides to a working set and removes excess content to stay within limits.
    /// </summary>
    Task<WorkingSetPackageModel> TrimWorkingSetToLimitsAsync(
        WorkingSetPackageModel package,
        CancellationToken cancellationToken = default);
}
