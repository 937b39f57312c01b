/*
 * Reads a hyperlink attachment by passing its http or https address to the web fetch service in
 * main-content mode with a 4000-token cap. It then shapes the result as an AttachmentText for the
 * composer. Success and every failure other than cancellation both yield an AttachmentText, so
 * callers can collect one entry per attachment without their own error handling. Failures carry
 * placeholder text naming the reason and the address.
 */
using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Module.AI.Contract.Services;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract.Models;

namespace Attain.Module.AI.Core.Utility;

/// <summary>
/// Resolves the one kind of Attain attachment that carries no downloadable file — a hyperlink,
/// whose content lives at the address in its <c>Link</c> — by fetching that page through the
/// module's web fetch service and converting it to text.
/// </summary>
public sealed class AttainHyperlinkReader
{
    /// <summary>Content extraction mode — the page's main readable body, not the full HTML.</summary>
    public const string ExtractionMode = "main";

    /// <summary>Token cap on the extracted page text, so one link cannot flood the context.</summary>
    public const int MaxTokens = 4000;

    private readonly IWebFetchService _fetchService;
    private readonly ILog _log;

    /// <summary>
    /// Both dependencies are required, and the constructor rejects null for either.
    /// </summary>
    public AttainHyperlinkReader(IWebFetchService fetchService, ILog log)
    {
        _fetchService = fetchService ?? throw new ArgumentNullException(nameof(fetchService));
        _log = log ?? throw new ArgumentNullException(nameof(log));
    }

    /// <summary>True when the attachment is a hyperlink: no inline data, a web address in its Link.</summary>
    public static bool IsHyperlink(AttachmentModel model)
        => string.IsNullOrEmpty(model.Data) && IsWebAddress(model.Link);

    /// <summary>True when the address uses the http or https scheme.</summary>
    public static bool IsWebAddress(string link)
        => Uri.TryCreate(link, UriKind.Absolute, out var uri)
           && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

    /// <summary>
    /// Fetches the hyperlink's page and converts it to text for injection. Never throws: every
    /// failure — a non-web address, a fetch error, an empty page — returns an explicit
    /// unreadable-attachment placeholder carrying the address, so the turn gets a response either
    /// way. Cancellation is the deliberate exception and propagates.
    /// </summary>
    public async Task<AttainAttachmentComposer.AttachmentText> ReadAsync(AttachmentModel model, CancellationToken cancellationToken = default)
    {
        // A missing Link becomes an empty string, which fails the web address check and yields the
        // placeholder without a fetch.
        var url = model.Link ?? string.Empty;
        if (!IsWebAddress(url))
            return Unreadable(model, "the address is not a web page");

        try
        {
            // The cancellation token is passed through so that a cancelled turn stops the fetch.
            var article = await _fetchService.FetchAsync(url, ExtractionMode, MaxTokens, cancellationToken);
            // A null result and whitespace-only content are both treated as unreadable.
            if (article == null || string.IsNullOrWhiteSpace(article.Content))
                return Unreadable(model, "the page returned no readable text");

            // The page title, when there is one, heads the extracted text.
            var text = string.IsNullOrWhiteSpace(article.Title)
                ? article.Content
                : "# " + article.Title.Trim() + "\n\n" + article.Content;
            // The address goes into FileName, so the composer shows it in parentheses after the
            // title whenever the two differ.
            return new AttainAttachmentComposer.AttachmentText(model.Title, url, text);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Only exceptions other than cancellation reach here. They are logged as warnings, and
            // their message becomes the placeholder's reason.
            _log.Warning($"Hyperlink attachment '{model.Title}' ({url}) could not be read: {ex.Message}");
            return Unreadable(model, ex.Message);
        }
    }

    /// <summary>The placeholder text for a hyperlink that could not be read, carrying the address so
    /// the model can still reason with the reference and offer the web fetcher.</summary>
    public static AttainAttachmentComposer.AttachmentText Unreadable(AttachmentModel model, string reason)
        => new(model.Title, model.Link,
            $"(This attachment is a hyperlink whose page could not be read: {reason}. Address: {model.Link}. The web_fetch tool may still be able to read it.)");
}
