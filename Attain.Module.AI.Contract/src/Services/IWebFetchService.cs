/*
 * Fetches a URL into an extracted article, given an extraction mode and a token limit; checks
 * whether a URL is reachable, returning a flag and a message; and extracts content from raw HTML.
 */
using Attain.Module.AI.Contract.Models;

namespace Attain.Module.AI.Contract.Services;

public interface IWebFetchService
{
    Task<ExtractedArticleModel> FetchAsync(string url, string extractionMode, int maxTokens, CancellationToken cancellationToken = default);
    Task<(bool isAccessible, string message)> CheckAvailabilityAsync(string url, CancellationToken cancellationToken = default);
    string ExtractHtmlContent(string html);
}
