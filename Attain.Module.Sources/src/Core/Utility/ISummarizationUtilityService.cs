using Attain.Module.Sources.Contract.Models;
using Attain.Contract;
using Attain.Core.Contract;

namespace Attain.Module.Sources.Core.Utility;

/// <summary>
/// Service responsible for generating summaries from extracted artifact text.
/// Transforms extracted text into structured SourceSummaryModel entries.
/// </summary>
public interface ISummarizationUtilityService : ISourcesCoreUtilityService, IServiceWithCache
{
    /// <summary>
    /// Generate summaries for all extracted text from a source's artifacts.
    /// 
    /// Processes each ArtifactTextModel from the source and creates corresponding
    /// SourceSummaryModel entries.
    /// </summary>
    /// <param name="sourceId">The source id to generate summaries for.</param>
    /// <param name="progressHandler">The progress handler to get updates on extraction progress.</param>
    /// <returns>A summarization result with counts and results of processed artifacts.</returns>
    Task<SummarizationResultModel> GenerateSummariesAsync(
        int sourceId,
        IProgressHandler progressHandler,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Generate grounding instructions that direct external AI agents to search and synthesize sources in Attain.
    /// This method analyzes available sources and produces appropriate grounding context based on user intent.
    /// </summary>
    /// <param name="sourceIds">The source ids to base grounding instructions on.</param>
    /// <param name="userPrompt">The user's query or research intent.</param>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    /// <returns>Grounding instructions model with directives for AI agents.</returns>
    Task<GroundingInstructionsModel> GenerateGroundingInstructionsAsync(
        int[] sourceIds,
        string userPrompt,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Generates multiple summary types for a source in sequence.
    /// Each persisted result is emitted immediately via the progress
    /// handler's ItemProcessedAsync contract.
    /// </summary>
    Task<List<TypedSummaryResultModel>> GenerateTypedSummariesAsync(
        int sourceId,
        string[]? types = null,
        IProgressHandler? progressHandler = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Generates a single user-defined summary type for a source using a caller-supplied prompt.
    /// The result is persisted under the given display name, which must not collide with
    /// the reserved Clean, GraphReady, or Concept built-in types.
    /// </summary>
    /// <param name="sourceId">The source id to summarize.</param>
    /// <param name="displayName">The persistence key for the new summary (case-insensitive; must not be reserved).</param>
    /// <param name="customPrompt">The caller-supplied prompt template; must contain the {{TEXT}} placeholder.</param>
    /// <param name="progressHandler">Optional progress handler for long-running summarization.</param>
    /// <param name="cancellationToken">Cancellation token for async operations.</param>
    Task<SourceSummaryGenerationResult> GenerateCustomTypedSummaryAsync(
        int sourceId,
        string displayName,
        string customPrompt,
        IProgressHandler? progressHandler = null,
        CancellationToken cancellationToken = default);
}
