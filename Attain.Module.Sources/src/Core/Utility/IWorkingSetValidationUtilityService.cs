/*
 * Defines an asynchronous contract for keeping a source working set within limits: it checks an
 * assembly request by source ids and token budget, exposes the limits, checks record, source and
 * character counts against them, and trims a package to fit.
 */
using Attain.Core.Contract;
using Attain.Module.Sources.Contract.Models;
using Attain.Module.Sources.Core.Services;

namespace Attain.Module.Sources.Core.Utility;

public interface IWorkingSetValidationUtilityService : ISourcesCoreUtilityService, IServiceWithCache
{
    Task<AssemblyRequestValidationResult> ValidateAssemblyRequestAsync(
        IReadOnlyCollection<int> sourceIds,
        int tokenBudget,
        CancellationToken cancellationToken = default);

    Task<WorkingSetLimitsModel> GetWorkingSetLimitsAsync(CancellationToken cancellationToken = default);

    Task<WorkingSetValidationResultModel> ValidateWorkingSetSizeAsync(
        int recordCount,
        int sourceCount,
        int totalChars,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes a whole package and returns a package model, so callers should use the returned value.
    /// </summary>
    Task<WorkingSetPackageModel> TrimWorkingSetToLimitsAsync(
        WorkingSetPackageModel package,
        CancellationToken cancellationToken = default);
}
