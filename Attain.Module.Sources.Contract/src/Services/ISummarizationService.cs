using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.Sources.Contract.Services;

/// <summary>
/// Service interface for summarization operations
/// </summary>
public interface ISummarizationService
{
	/// <summary>
	/// Generates comprehensive summaries for a source (overview and detailed)
	/// </summary>
	/// <param name="sourceId">The ID of the source to summarize</param>
	/// <param name="progressHandler">Handler for tracking and reporting progress updates</param>
	/// <param name="cancellationToken">Cancellation token for operation cancellation</param>
	/// <returns>Result containing summary creation status</returns>
	Task<SummarizationResultModel> GenerateSummariesAsync(int sourceId, IProgressHandler progressHandler, CancellationToken cancellationToken = default);

	/// <summary>
	/// Generate grounding instructions using source summaries and user prompt
	/// </summary>
	/// <param name="sourceIds">Array of source IDs to use for grounding context</param>
	/// <param name="userPrompt">User's grounding requirements and preferences</param>
	/// <param name="cancellationToken">Cancellation token</param>
	/// <returns>Generated grounding instructions</returns>
	Task<GroundingInstructionsModel> GenerateGroundingInstructionsAsync(
		int[] sourceIds,
		string userPrompt,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Generate multiple typed summaries for a source (overview, detailed, thematic, rhetoric)
	/// </summary>
	/// <param name="sourceId">Source ID to summarize</param>
	/// <param name="types">Summary types to generate (default: all four)</param>
	/// <param name="progressHandler">Progress handler for tracking</param>
	/// <param name="cancellationToken">Cancellation token</param>
	/// <returns>List of generated summary results</returns>
	Task<List<TypedSummaryResultModel>> GenerateTypedSummariesAsync(
		int sourceId,
		string[]? types = null,
		IProgressHandler? progressHandler = null,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Generate a custom typed summary using a custom prompt
	/// </summary>
	/// <param name="sourceId">Source ID to summarize</param>
	/// <param name="displayName">Display name for the custom summary (used as summary type)</param>
	/// <param name="customPrompt">Custom prompt to use for summarization</param>
	/// <param name="progressHandler">Progress handler for tracking</param>
	/// <param name="cancellationToken">Cancellation token</param>
	/// <returns>Result containing the generated custom typed summary</returns>
	Task<SourceSummaryGenerationResult> GenerateCustomTypedSummaryAsync(
		int sourceId,
		string displayName,
		string customPrompt,
		IProgressHandler? progressHandler = null,
		CancellationToken cancellationToken = default);
}
