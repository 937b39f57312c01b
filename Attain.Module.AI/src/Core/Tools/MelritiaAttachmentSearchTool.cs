/*
 * Keyword search inside an attachment stored on an achievement, exposed to the chat model as a
 * tool, with results returned as a JSON string. OnExecuteAsync validates the arguments and lets
 * the base class's ClampMelritiaAttachment veto the id. It then loads the attachment through the
 * attachments utility service and base64-decodes its stored data. ExtractTextAsync turns those
 * bytes into text, trying the injected converters first and a plain-text decode last. The text is
 * then searched with the static AttachmentContentSearchTool.SearchContent, so excerpt selection
 * matches the chat-attachment tool.
 */
using Attain.Contract.Logging;
using Attain.Core.Contract.Utility;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Core.Converters;
using Attain.Module.AI.Core.Utility;
using Attain.Module.AI.Storage;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using OpenAI.Chat;

namespace Attain.Module.AI.Core.Tools;

/// <summary>
/// Searches within Melritia-record attachments (the files an achievement carries) by keyword and
/// returns relevant excerpts. Mirrors <see cref="AttachmentContentSearchTool"/>: the attachment is
/// loaded from the achievement graph rather than the chat attachment set, but the bytes are
/// extracted with the exact same converter pipeline (PDF / DOCX / Excel / PPT / image OCR / HTML /
/// text), so the agent gets the same depth of grounding on every attachment kind.
/// </summary>
[Export(typeof(IChatTool), DependencyScope.Scoped)]
public class MelritiaAttachmentSearchTool : ChatToolBase
{
    private readonly IAttachmentsUtilityService _attachments;

    private readonly IEnumerable<IChatMessageContentPartConverter> _converters;

    public MelritiaAttachmentSearchTool(
        ILog log, IAttachmentsUtilityService attachments,
        IEnumerable<IChatMessageContentPartConverter> converters)
        : base(log)
    {
        _attachments = attachments ?? throw new ArgumentNullException(nameof(attachments));
        // A null converter set becomes empty, so extraction then goes straight to the plain-text
        // decode.
        _converters = converters ?? Enumerable.Empty<IChatMessageContentPartConverter>();
    }

    /// <summary>
    /// Tool identifier the chat model calls by; the descriptions here also refer to
    /// search_in_attachment and web_fetch by name.
    /// </summary>
    public override string Name => "search_in_melritia_attachment";

    public override string Description =>
        "Searches for specific information within an MELRITIA RECORD attachment — a file stored " +
        "on an achievement (the ids the context labels 'Melritia record attachment'). " +
        "IMPORTANT: DO NOT USE for files uploaded into the chat (use search_in_attachment) " +
        "or for internet URLs (use web_fetch); the two attachment kinds have independent ids " +
        "and are NOT interchangeable. " +
        "Searches by keywords and returns relevant excerpts. " +
        "All keywords are searched independently (not as exact phrases); " +
        "use 2-4 specific keywords for best results.";

    /// <summary>
    /// Only attachment_id and search_query are required; max_results and excerpt_length fall back
    /// to defaults in OnExecuteAsync.
    /// </summary>
    public override object GetParametersSchema() => new
    {
        type = "object",
        properties = new
        {
            attachment_id = new
            {
                type = "integer",
                description = "The ID of the Melritia record attachment to search in (as labeled in the UI context)"
            },
            search_query = new
            {
                type = "string",
                description =
                    "2-4 specific keywords to search for (space-separated). " +
                    "Each word is searched independently; do NOT use OR/AND operators."
            },
            max_results = new
            {
                type = "integer",
                description = "Maximum number of matching excerpts to return. Defaults to 3. Use 5-10 for broader searches."
            },
            excerpt_length = new
            {
                type = "integer",
                description = "Characters of context around each match. Options: 300 (brief), 600 (standard), 1200 (detailed). Defaults to 600."
            }
        },
        required = new[] { "attachment_id", "search_query" }
    };

    /// <summary>
    /// Each outcome, including validation failures, comes back as a serialized JSON object rather
    /// than an exception, so the model can read the error or hint and adjust its next call.
    /// </summary>
    public override async Task<string> OnExecuteAsync(string arguments)
    {
        // Null arguments are parsed as an empty object, which leaves AttachmentId at 0 and is then
        // rejected below.
        var parameters = JsonConvert.DeserializeObject<Parameters>(arguments ?? "{}");

        if (parameters?.AttachmentId is null or <= 0)
            return JsonConvert.SerializeObject(new { error = "attachment_id is required and must be a valid positive integer" });

        if (string.IsNullOrWhiteSpace(parameters.SearchQuery))
            return JsonConvert.SerializeObject(new { error = "search_query is required and cannot be empty" });

        // A non-null string from the base check is returned as the error before any attachment is
        // loaded.
        var scoped = ClampMelritiaAttachment(parameters.AttachmentId);
        if (scoped != null)
            return JsonConvert.SerializeObject(new { error = scoped });

        // A single id is requested, so at most one model is used; an empty result yields the
        // not-found error.
        var model = _attachments.GetForGrounding(new[] { parameters.AttachmentId }).FirstOrDefault();
        if (model is null)
            return JsonConvert.SerializeObject(new
            {
                error = $"Melritia attachment with ID {parameters.AttachmentId} not found",
                hint = "Check the id against the UI context; a chat upload needs search_in_attachment instead"
            });

        // Empty Data means nothing was stored as a file, so the link decides which response is
        // returned.
        if (string.IsNullOrEmpty(model.Data))
        {
            // hyperlink attachment → point the model at the URL instead of failing with a bare
            // "no content"
            var link = model.Link ?? string.Empty;
            // Only http or https links get the web_fetch hint; any other link falls through to the
            // plain no-content error.
            if (link.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                link.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return JsonConvert.SerializeObject(new
                {
                    message = "This Melritia attachment is a hyperlink, not a stored file — there is no content to search here.",
                    title = model.Title,
                    url = link,
                    hint = "Fetch the URL with the web_fetch tool to read its content."
                });
            return JsonConvert.SerializeObject(new { error = "Attachment has no stored content", title = model.Title, url = model.Link });
        }

        byte[] bytes;
        // Stored data is base64 text; malformed input is reported instead of propagating
        // FormatException.
        try { bytes = Convert.FromBase64String(model.Data); }
        catch (FormatException)
        {
            return JsonConvert.SerializeObject(new { error = "Attachment content could not be decoded" });
        }

        // The attachment's link is passed as the file name, so its extension drives converter
        // selection.
        var text = await ExtractTextAsync(model.Link, model.MimeType, bytes);
        // Null means neither a converter nor the text decoder produced text.
        if (text is null)
            return JsonConvert.SerializeObject(new { error = "Attachment content is binary and cannot be searched", url = model.Link });

        // Defaults to 3 and is capped at 20, e.g. a request for 50 searches for 20 excerpts.
        var maxResults = Math.Min(parameters.MaxResults ?? 3, 20);
        // Defaults to 600 characters when omitted; other values are passed on unchanged.
        var excerptLength = parameters.ExcerptLength ?? 600;
        var results = AttachmentContentSearchTool.SearchContent(text, parameters.SearchQuery, maxResults, excerptLength);

        // No match is reported as a message rather than an error, with a suggestion to change
        // keywords.
        if (!results.Any())
            return JsonConvert.SerializeObject(new
            {
                message = "No matching content found",
                search_query = parameters.SearchQuery,
                suggestion = "Try different keywords or broader search terms",
                attachment = new { title = model.Title, url = model.Link }
            }, Formatting.Indented);

        return JsonConvert.SerializeObject(new
        {
            attachment_id = parameters.AttachmentId,
            title = model.Title,
            url = model.Link,
            search_query = parameters.SearchQuery,
            results_count = results.Count,
            results
        }, Formatting.Indented);
    }

    /// <summary>
    /// Converters first (PDF/DOCX/Excel/PPT/image/HTML), plain-text decode second. The converters
    /// need a chat-attachment shaped carrier (filename → extension → file type), so the Melritia
    /// attachment's bytes ride in a throwaway <see cref="GAIChatAttachment"/>.
    /// </summary>
    private async Task<string> ExtractTextAsync(string fileName, string contentType, byte[] bytes)
    {
        // Extension is lowercased without its dot, e.g. "Report.PDF" gives "pdf"; a null name
        // gives an empty string.
        var ext = Path.GetExtension(fileName)?.TrimStart('.').ToLowerInvariant() ?? string.Empty;
        var mime = contentType?.ToLowerInvariant() ?? string.Empty;

        // A converter qualifies by extension or by MIME type; they are tried in enumeration order
        // and the first non-blank result wins.
        foreach (var converter in _converters.Where(c =>
                     c.SupportedFileTypes.Contains(ext) || c.SupportedContentTypes.Contains(mime)))
        {
            try
            {
                // A fresh carrier is built for each converter; with no file name the fallback is
                // "attachment." plus the extension.
                var carrier = new GAIChatAttachment
                {
                    FileName = fileName ?? ("attachment." + ext),
                    ContentType = contentType,
                    Data = bytes,
                    Size = bytes.Length
                };

                var parts = await converter.ConvertAsync(carrier, string.Empty);
                // Only parts carrying text are kept, joined by newlines; a null part list counts
                // as no result.
                var extracted = parts == null ? null
                    : string.Join("\n", parts.Where(p => !string.IsNullOrEmpty(p.Text)).Select(p => p.Text));
                if (!string.IsNullOrWhiteSpace(extracted))
                    return extracted;
            }
            catch (Exception ex)
            {
                // A failing converter is logged and the loop moves on to the next candidate
                // instead of aborting the search.
                Log.Warning($"Converter {converter.GetType().Name} failed on attachment '{fileName}': {ex.Message}");
            }
        }

        // Last resort when no converter yields text; a failed decode returns null, which the
        // caller reports as binary content.
        return AttachmentTextDecoder.TryDecodeText(bytes, out var text) ? text : null;
    }

    /// <summary>
    /// Deserialization target for the tool arguments, mapped to the snake_case names in the schema.
    /// </summary>
    private class Parameters
    {
        /// <summary>
        /// Non-nullable, so a missing attachment_id deserializes to 0 and fails the positive-id
        /// check.
        /// </summary>
        [JsonProperty("attachment_id")]
        public int AttachmentId { get; set; }

        [JsonProperty("search_query")]
        public string SearchQuery { get; set; } = string.Empty;

        /// <summary>
        /// Nullable so that an omitted value can be told apart and replaced by the default of 3.
        /// </summary>
        [JsonProperty("max_results")]
        public int? MaxResults { get; set; }

        /// <summary>
        /// Nullable for the same reason; an omitted value becomes 600.
        /// </summary>
        [JsonProperty("excerpt_length")]
        public int? ExcerptLength { get; set; }
    }
}
