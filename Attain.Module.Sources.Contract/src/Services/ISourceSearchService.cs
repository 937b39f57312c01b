using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.Sources.Contract.Services;

/// <summary>
/// Service for searching Source artifacts with semantic and text capabilities
/// </summary>
public interface ISourceSearchService
{
	/// <summary>
	/// Perform semantic search within Source artifacts
	/// </summary>
	/// <param name="artifactTextId">ID of the ArtifactText to search</param>
	/// <param name="query">Search query</param>
	/// <param name="maxResults">Maximum number of results to return</param>
	/// <param name="cancellationToken">Cancellation token</param>
	/// <returns>Search result chunks</returns>
	Task<List<SearchResultChunkModel>> SearchArtifactChunks(
		int artifactTextId,
		string query,
		int maxResults = 3,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Get detailed summary for a specific Source (stored as type: "detailed")
	/// </summary>
	/// <param name="sourceId">ID of the Source</param>
	/// <param name="cancellationToken">Cancellation token</param>
	/// <returns>Detailed summary text</returns>
	Task<string> GetDetailedSummary(int sourceId, CancellationToken cancellationToken = default);

	/// <summary>
	/// Get detailed summaries for multiple Sources (stored as type: "detailed")
	/// </summary>
	/// <param name="sourceIds">IDs of the Sources</param>
	/// <param name="cancellationToken">Cancellation token</param>
	/// <returns>Combined detailed summaries with source attribution</returns>
	Task<string> GetDetailedSummary(int[] sourceIds, CancellationToken cancellationToken = default);

	/// <summary>
	/// Search within summary content for a specific Source
	/// </summary>
	/// <param name="sourceId">ID of the Source</param>
	/// <param name="query">Search query</param>
	/// <param name="summaryType">Type of summary to search (overview, detailed, thematic, rhetoric)</param>
	/// <param name="cancellationToken">Cancellation token</param>
	/// <returns>Matching summary text</returns>
	Task<string> SearchSummaryText(
		int sourceId,
		string query,
		string summaryType,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Get summary of specific type for a source
	/// </summary>
	/// <param name="sourceId">Source ID to summarize</param>
	/// <param name="summaryType">Type of summary to retrieve (overview, detailed, thematic, rhetoric)</param>
	/// <param name="cancellationToken">Cancellation token</param>
	/// <returns>Result containing the summary content for the specified type</returns>
	Task<SourceSummaryGenerationResult> GetSummaryByType(int sourceId, string summaryType, CancellationToken cancellationToken = default);

	/// <summary>
	/// Search source content with context and progressive expansion
	/// </summary>
	/// <param name="sourceId">ID of the Source</param>
	/// <param name="query">Search query</param>
	/// <param name="cancellationToken">Cancellation token</param>
	/// <returns>Search results with context</returns>
	Task<string> SearchSourceText(
		int sourceId,
		string query,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Search source content across multiple sources
	/// </summary>
	/// <param name="sourceIds">IDs of the Sources</param>
	/// <param name="query">Search query</param>
	/// <param name="cancellationToken">Cancellation token</param>
	/// <returns>Merged search results with source attribution</returns>
	Task<string> SearchSourcesText(
		int[] sourceIds,
		string query,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Search within specific artifacts for relevant chunks
	/// </summary>
	/// <param name="artifactTextIds">IDs of the ArtifactText entities to search</param>
	/// <param name="query">Search query</param>
	/// <param name="maxResults">Maximum number of chunks to return</param>
	/// <param name="cancellationToken">Cancellation token</param>
	/// <returns>Relevant text chunks with source attribution</returns>
	Task<List<SearchResultChunkModel>> SearchArtifactsAsync(
		int[] artifactTextIds,
		string query,
		int maxResults = 5,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Exact/regex text search across source artifacts with snippet windows.
	/// </summary>
	/// <param name="sourceId">Target Source ID</param>
	/// <param name="term">Search term or regex pattern</param>
	/// <param name="caseInsensitive">Whether the search is case-insensitive</param>
	/// <param name="regex">Whether to enable regular expression search</param>
	/// <param name="maxSnippetsPerArtifact">Cap on snippets returned per artifact</param>
	/// <param name="excerptWindow">Characters before/after match to include in snippet</param>
	/// <param name="cancellationToken">Cancellation token</param>
	Task<TextSearchResultModel> SearchExactText(
		int sourceId,
		string term,
		bool caseInsensitive = false,
		bool regex = false,
		int maxSnippetsPerArtifact = 10,
		int excerptWindow = 1000,
		CancellationToken cancellationToken = default);

	/// <summary>
	/// Get page counts for source artifacts
	/// </summary>
	/// <param name="sourceId">Source ID to analyze</param>
	/// <param name="artifactId">Optional specific artifact ID to analyze</param>
	/// <param name="cancellationToken">Cancellation token</param>
	Task<List<PageCountResultModel>> GetPageCounts(
		int sourceId,
		int? artifactId = null,
		CancellationToken cancellationToken = default);


	/// <summary>
	/// Get page content for a specific artifact page with navigation
	/// </summary>
	/// <param name="artifactId">Artifact ID</param>
	/// <param name="pageNumber">Page number to retrieve</param>
	/// <param name="cancellationToken">Cancellation token</param>
	Task<PageContentResultModel> GetPageContent(
		int artifactId,
		int pageNumber,
		CancellationToken cancellationToken = default);
}
