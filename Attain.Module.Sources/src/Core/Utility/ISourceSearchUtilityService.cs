using Attain.Core.Contract;
using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.Sources.Core.Utility;

/// <summary>
/// Utility service for searching sources by semantic similarity using vector embeddings.
/// </summary>
public interface ISourceSearchUtilityService: ISourcesCoreUtilityService, IServiceWithCache
{
    /// <summary>
    /// Searches artifact text chunks by semantic similarity using vector embeddings.
    /// </summary>
    Task<List<SearchResultChunkModel>> SearchArtifactChunks(
        int artifactTextId,
        string query,
        int maxResults = 3,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the detailed summary for an artifact text, if it exists.
    /// </summary>
    Task<string> GetDetailedSummary(int sourceId, CancellationToken cancellationToken = default);
    Task<string> GetDetailedSummary(int[] sourceIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches a source's summary text content by semantic similarity using vector embeddings
    /// against the SourceSummaryEmbedding KPL. Uses the indexed float8[] embedding column.
    /// </summary>
    Task<string> SearchSummaryText(
        int sourceId,
        string query,
        string summaryType,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the summary for a source by artifact type. Returns null if not found.
    /// </summary>
    Task<SourceSummaryGenerationResult?> GetSummaryByType(
        int sourceId,
        string summaryType,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches an entire source's text content by semantic similarity using vector embeddings.
    /// Returns matching chunks from across all artifacts belonging to the source.
    /// </summary>
    Task<string> SearchSourceText(
        int sourceId,
        string query,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches entire text content for multiple sources by semantic similarity using vector embeddings.
    /// Returns consolidated matching chunks from across all artifacts belonging to the given sources.
    /// </summary>
    Task<string> SearchSourcesText(
        int[] sourceIds,
        string query,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches multiple artifact text content by semantic similarity using vector embeddings.
    /// Returns consolidated matching chunks from across all provided artifact text IDs.
    /// </summary>
    Task<List<SearchResultChunkModel>> SearchArtifactsAsync(
        int[] artifactTextIds,
        string query,
        int maxResults = 5,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Exact (non-semantic) text search. Returns umebai-style snippets spanning
    /// within-sentence windows across every artifact of a source.
    /// </summary>
    Task<TextSearchResultModel> SearchExactText(
        int sourceId,
        string term,
        bool caseInsensitive = false,
        bool regex = false,
        int maxSnippetsPerArtifact = 10,
        int excerptWindow = 1000,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the page count of every page-bearing artifact in a source.
    /// </summary>
    Task<List<PageCountResultModel>> GetPageCounts(
        int sourceId,
        int? artifactId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the text of a specific page of a specific artifact.
    /// </summary>
    Task<PageContentResultModel> GetPageContent(
        int artifactId,
        int pageNumber,
        CancellationToken cancellationToken = default);
}
