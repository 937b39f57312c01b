using Attain.Core.Contract;
using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.Sources.Core.Utility;

/// <summary>
/// Utility service for assembling bounded working sets from available sources.
/// Selects sources and chunks to build token-budget-constrained synthesis packages.
/// </summary>
public interface IWorkingSetAssemblyUtilityService : ISourcesCoreUtilityService, IServiceWithCache
{
    /// <summary>
    /// Assembles a bounded working set of sources and chunks for AI synthesis.
    /// Selects recent, valid sources deterministically and embeds FNV-1a hashes
    /// for provenance tracking up to the specified list and index level.
    /// </summary>
    /// <param name="tokenBudget">Maximum tokens to include (default 100,000)</param>
    /// <param name="includeRecords">Whether to embed hash values (true) or placeholders (false)</param>
    /// <param name="changedSince">Optional filter to only include sources modified after this date</param>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>Assembled working set package with selected sources and optional records metadata.</returns>
    Task<WorkingSetPackageModel> AssembleWorkingSetAsync(
        int tokenBudget = 100000,
        bool includeRecords = true,
        DateTime? changedSince = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Assembles a working set containing only the specifically requested sources.
    /// Optionally includes all records islanded to those sources.
    /// Catches missing sources with warnings and compacts to available sources.
    /// </summary>
    /// <param name="request">Request containing targeted source IDs and record inclusion flag.</param>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>Assembled working set for requested sources and their islanded records.</returns>
    Task<WorkingSetPackageModel> AssembleWorkingSetForSourcesAsync(
        AssembleForRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets statistics about the current working set (source count, record count, unassigned records).
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>Working set statistics summary.</returns>
    Task<WorkingSetStatisticsModel> GetWorkingSetStatisticsAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Validates whether the current working set has any sources available for assembly.
    /// Used by controllers to return diagnostic messages about empty working sets.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>Validation result with diagnostic messages if set is empty.</returns>
    Task<WorkingSetValidationResult> ValidateWorkingSetReadinessAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a map of source ID to human-readable title for the provided source ids.
    /// Falls back to "Source {id}" when a source's title field is null or empty.
    /// </summary>
    Task<IDictionary<int, string>> GetSourceTitlesAsync(
        IEnumerable<int> sourceIds,
        CancellationToken cancellationToken = default);
}
