/*
 * Declares summary generation and lookup keyed by a source id and a summary type string, extending
 * ISourcesCoreUtilityService and IServiceWithCache.
 */
namespace Attain.Module.Sources.Core.Utility;

using Attain.Core.Contract;
using Attain.Module.Sources.Contract.Models;

/// <summary>
/// Business-logic service for generating AI summaries from source artifacts.
/// </summary>
public interface ISourceSummaryUtilityService : ISourcesCoreUtilityService, IServiceWithCache
{
    /// <summary>
    /// Generate returns a non-null result, while GetSummaryAsync may return null.
    /// </summary>
    Task<SourceSummaryGenerationResult> GenerateSummaryAsync(
        int sourceId,
        string summaryType,
        CancellationToken cancellationToken = default);

    Task<SourceSummaryGenerationResult?> GetSummaryAsync(
        int sourceId,
        string summaryType,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes only a source id, with no type parameter, so it is not filtered by type.
    /// </summary>
    Task<List<SourceSummaryGenerationResult>> GetSummariesBySourceAsync(
        int sourceId,
        CancellationToken cancellationToken = default);
}
