/*
 * Provides text and summary search over sources and artifacts by forwarding each call unchanged to
 * an injected ISourceSearchUtilityService and returning its task unawaited. Apart from the
 * parameter defaults it holds no state and adds no validation, so all query handling and page
 * lookups happen in the utility.
 */
using Attain.Core.Contract.Configuration;
using Attain.Module.Sources.Contract.Models;
using Attain.Module.Sources.Contract.Services;
using Attain.Module.Sources.Core.Utility;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Module.Sources.Core.Services;

/// <summary>
/// Service implementation for text search across artifact chunks.
/// </summary>
[ServiceExport(typeof(ISourceSearchService), typeof(ISourcesCoreUtilityService), DependencyScope.Singleton)]
[ServiceFilterAttribute]
public class SourceSearchService : SourcesCoreService, ISourceSearchService
{
    private readonly ISourceSearchUtilityService _utility;

    public SourceSearchService(SourcesCoreDependencies coreDependencies, ISourceSearchUtilityService utility) : base(coreDependencies)
    {
        _utility = utility;
    }

    /// <summary>
    /// maxResults defaults to 3 here but to 5 in SearchArtifactsAsync, so omitting it gives
    /// different values depending on the method. Callers through the interface get the interface's
    /// defaults instead.
    /// </summary>
    public Task<List<SearchResultChunkModel>> SearchArtifactChunks(int artifactTextId, string query, int maxResults = 3, CancellationToken cancellationToken = default)
        => _utility.SearchArtifactChunks(artifactTextId, query, maxResults, cancellationToken);

    public Task<string> GetDetailedSummary(int sourceId, CancellationToken cancellationToken = default)
        => _utility.GetDetailedSummary(sourceId, cancellationToken);

    /// <summary>
    /// The overload is picked by argument type: an int selects the single-source form and an int[]
    /// selects this one, so a one-element array still takes this path.
    /// </summary>
    public Task<string> GetDetailedSummary(int[] sourceIds, CancellationToken cancellationToken = default)
        => _utility.GetDetailedSummary(sourceIds, cancellationToken);

    public Task<string> SearchSummaryText(int sourceId, string query, string summaryType, CancellationToken cancellationToken = default)
        => _utility.SearchSummaryText(sourceId, query, summaryType, cancellationToken);

    public Task<SourceSummaryGenerationResult> GetSummaryByType(int sourceId, string summaryType, CancellationToken cancellationToken = default)
        => _utility.GetSummaryByType(sourceId, summaryType, cancellationToken);

    public Task<string> SearchSourceText(int sourceId, string query, CancellationToken cancellationToken = default)
        => _utility.SearchSourceText(sourceId, query, cancellationToken);

    /// <summary>
    /// The plural counterpart of SearchSourceText, taking an array of source ids with the same
    /// query.
    /// </summary>
    public Task<string> SearchSourcesText(int[] sourceIds, string query, CancellationToken cancellationToken = default)
        => _utility.SearchSourcesText(sourceIds, query, cancellationToken);

    public Task<List<SearchResultChunkModel>> SearchArtifactsAsync(int[] artifactTextIds, string query, int maxResults = 5, CancellationToken cancellationToken = default)
        => _utility.SearchArtifactsAsync(artifactTextIds, query, maxResults, cancellationToken);

    /// <summary>
    /// With no optional arguments the call passes caseInsensitive false, regex false,
    /// maxSnippetsPerArtifact 10 and excerptWindow 1000. All values are forwarded in their declared
    /// order.
    /// </summary>
    public Task<TextSearchResultModel> SearchExactText(int sourceId, string term, bool caseInsensitive = false, bool regex = false, int maxSnippetsPerArtifact = 10, int excerptWindow = 1000, CancellationToken cancellationToken = default)
        => _utility.SearchExactText(sourceId, term, caseInsensitive, regex, maxSnippetsPerArtifact, excerptWindow, cancellationToken);

    /// <summary>
    /// artifactId is nullable and defaults to null, and null is forwarded as is rather than
    /// replaced.
    /// </summary>
    public Task<List<PageCountResultModel>> GetPageCounts(int sourceId, int? artifactId = null, CancellationToken cancellationToken = default)
        => _utility.GetPageCounts(sourceId, artifactId, cancellationToken);

    public Task<PageContentResultModel> GetPageContent(int artifactId, int pageNumber, CancellationToken cancellationToken = default)
        => _utility.GetPageContent(artifactId, pageNumber, cancellationToken);
}
