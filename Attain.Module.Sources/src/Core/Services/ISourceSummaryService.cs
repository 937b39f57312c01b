/*
 * Declares three async summary operations keyed by a source id and a summary type string. Generate
 * and the single get both return a nullable result, and the per-source listing returns a List.
 */
using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.Sources.Core.Services;

/// <summary>
/// Business-logic service for generating AI summaries from source artifacts.
/// </summary>
public interface ISourceSummaryService
{
    /// <summary>
    /// The result is nullable here, unlike the generate method of ISourceSummaryUtilityService.
    /// </summary>
    Task<SourceSummaryGenerationResult?> GenerateSummaryAsync(
        int sourceId,
        string summaryType,
        CancellationToken cancellationToken = default);

    Task<SourceSummaryGenerationResult?> GetSummaryAsync(
        int sourceId,
        string summaryType,
        CancellationToken cancellationToken = default);

    Task<List<SourceSummaryGenerationResult>> GetSummariesBySourceAsync(
        int sourceId,
        CancellationToken cancellationToken = default);
}
