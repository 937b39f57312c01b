/*
 * Turns one chat attachment into model content parts plus a token estimate, and renders a
 * session's attachment list as a text catalog. Pre-parsed attachments go through a budget-aware
 * fidelity policy (full text, summary or a reference line), images are embedded and converted to
 * PNG when they are not PNG or JPEG, and other files go through the first matching converter, then
 * UTF-8 decoding, then a metadata line. Text token counts come from the worker AI service
 * estimator, and each image counts as a flat 500. The catalog is read sorted by Id, with a row
 * cap, and marks entries outside the grounded id set.
 */
using OpenAI.Chat;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Attain.Contract;
using Attain.Contract.Exceptions;
using Attain.Core;
using Attain.Module.AI.Configuration;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Contract.Services;
using Attain.Module.AI.Converters.E2M;
using Attain.Module.AI.Core.Converters;
using Attain.Module.AI.Core.Tools;
using Attain.Module.AI.Storage;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;

namespace Attain.Module.AI.Core.Utility;


public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService
{
    /// <summary>
    /// Holds a streamed turn's text, tool calls and finish reason.
    /// </summary>
    private sealed class StreamingTurnResult
    {
        public required string Content { get; init; } = "";
        public required List<ChatToolCall> ToolCalls { get; init; }
        public ChatFinishReason? FinishReason { get; init; }
    }

    /// <summary>
    /// Returns the parts and the tokens they cost. The image branch may rewrite attachment.Data and
    /// ContentType in place, so callers that reuse the attachment later see the PNG version.
    /// </summary>
    private async Task<AttachmentResult> ProcessAttachmentWithFidelityAsync(
        GAIChatAttachment attachment,
        int messagePosition,
        int totalMessages,
        int remainingBudget)
    {
        var parts = new List<ChatMessageContentPart>();
        var tokens = 0;
        // Null becomes empty and the value is lower-cased, so the StartsWith and converter
        // content-type checks below ignore case.
        var ct = (attachment.ContentType ?? string.Empty).ToLowerInvariant();

        // Pre-parsed content: token-budget-aware fidelity policy.
        if (attachment.ParsedAt.HasValue && !string.IsNullOrEmpty(attachment.ParsedContent))
        {
            // The level depends on the message position, the remaining budget, the stored full
            // token count and the summary's estimated size.
            var level = DetermineAttachmentFidelity(
                messagePosition, totalMessages, remainingBudget, attachment);

            string content;
            switch (level)
            {
                case AttachmentFidelityLevel.Full:
                    // The log shows the stored TokenCount, but the tokens added below are
                    // re-estimated from the text actually sent.
                    content = attachment.ParsedContent!;
                    Log.Info($"Attachment {attachment.Id} ({attachment.FileName}): Using FULL content ({attachment.TokenCount} tokens)");
                    break;
                case AttachmentFidelityLevel.Summary:
                    content = attachment.ContentSummary!;
                    var summaryTokens = EstimateTextTokens(content);
                    Log.Info($"Attachment {attachment.Id} ({attachment.FileName}): Using SUMMARY ({summaryTokens} tokens, original: {attachment.TokenCount})");
                    break;
                default:
                    // The reference names the id and the search_in_attachment tool, so the model
                    // can still reach the file without its content in the prompt.
                    content = $"[Attachment content not included due to token limits: {attachment.FileName} (ID={attachment.Id}), {attachment.TokenCount} tokens. The file is stored and readable: search it with the search_in_attachment tool using attachment id {attachment.Id}.]";
                    Log.Info($"Attachment {attachment.Id} ({attachment.FileName}): Using REFERENCE ONLY");
                    break;
            }

            parts.Add(ChatMessageContentPart.CreateTextPart(content));
            tokens += EstimateTextTokens(content);
        }
        // Image attachment: embed as an image part.
        else if (ct.StartsWith("image/") && attachment.Data is { Length: > 0 })
        {
            // For example "image/jpeg" gives "jpeg" and is sent as is, while "image/webp" gives
            // "webp" and goes to conversion.
            var subtype = ct.Replace("image/", string.Empty);
            if (subtype is not ("png" or "jpeg" or "jpg"))
            {
                // Convert non-PNG/JPEG images (GIF, BMP, TIFF, WebP, ...) to PNG.
                try
                {
                    // If conversion throws, the original bytes and content type are kept and still
                    // embedded below.
                    attachment.Data = ImageMagickToPngConverter.ConvertImageToPng(attachment.Data);
                    attachment.ContentType = "image/png";
                }
                catch (Exception convEx)
                {
                    Log.Warning($"Failed to convert image attachment {attachment.Id} to PNG: {convEx.Message}");
                }
            }

            var imagePart = ChatMessageContentPart.CreateImagePart(
                new BinaryData(attachment.Data),
                attachment.ContentType ?? "image/png",
                ChatImageDetailLevel.Auto);
            parts.Add(imagePart);
            // A flat estimate that ignores image size and detail level.
            tokens += 500; // rough, variable per image
        }
        // Everything else: converter pipeline, then raw-data fallback.
        else
        {
            // For example "Report.PDF" gives "PDF"; unlike ct, the extension is not lower-cased.
            var ext = Path.GetExtension(attachment.FileName)?.TrimStart('.') ?? string.Empty;
            var info = $"\n[Attachment: {attachment.FileName}, ContentType: {attachment.ContentType}, Size: {attachment.Size} bytes]\n";

            bool converted = false;
            // Candidates keep the order of _availableConverters, and the first one that returns
            // any parts wins because of the break below.
            var suitableConverters = _availableConverters
                .Where(c => c.SupportedFileTypes.Contains(ext) || c.SupportedContentTypes.Contains(ct))
                .ToList();

            foreach (var converter in suitableConverters)
            {
                var converterParts = await converter.ConvertAsync(attachment, info);
                if (converterParts is not null && converterParts.Any())
                {
                    // When the converter returned no text (for example only image parts), the
                    // metadata line is added first so the model still sees the file name, type and
                    // size.
                    if (!converterParts.Any(p => !string.IsNullOrEmpty(p.Text)))
                    {
                        parts.Add(ChatMessageContentPart.CreateTextPart(info));
                        tokens += EstimateTextTokens(info);
                    }

                    // At this point parts is empty or holds only the info line, so the Union
                    // appends the converter parts after it.
                    parts = parts.Union(converterParts).ToList();
                    converted = true;

                    // Text parts are estimated, image parts cost 500, and any other part adds
                    // nothing.
                    foreach (var part in converterParts)
                    {
                        if (part.Text is not null)
                            tokens += EstimateTextTokens(part.Text);
                        else if (part.ImageBytes is not null)
                            tokens += 500;
                    }
                    break;
                }
            }

            // Reached when no converter matched or every matching converter returned null or no
            // parts.
            if (!converted)
            {
                if (attachment.Data is { Length: > 0 })
                {
                    try
                    {
                        // The raw bytes are decoded as UTF-8 and sent as plain text; the metadata
                        // line is used instead if decoding throws.
                        var text = new System.Text.UTF8Encoding(false, true).GetString(attachment.Data);
                        parts.Add(ChatMessageContentPart.CreateTextPart(text));
                        tokens += EstimateTextTokens(text);
                    }
                    catch
                    {
                        parts.Add(ChatMessageContentPart.CreateTextPart(info));
                        tokens += EstimateTextTokens(info);
                    }
                }
                else
                {
                    // Without data, only the file name, type and size reach the model.
                    parts.Add(ChatMessageContentPart.CreateTextPart(info));
                    tokens += EstimateTextTokens(info);
                }
            }
        }

        return new AttachmentResult { Parts = parts, Tokens = tokens };
    }

    /// <summary>
    /// A blank summary is passed as null so the policy knows none exists, and a missing TokenCount
    /// is passed as 0.
    /// </summary>
    private AttachmentFidelityLevel DetermineAttachmentFidelity(
        int messagePosition,
        int totalMessages,
        int remainingBudget,
        GAIChatAttachment attachment)
    {
        int? summaryTokenCount = string.IsNullOrWhiteSpace(attachment.ContentSummary)
            ? null
            : EstimateTextTokens(attachment.ContentSummary!);

        return AttachmentFidelityPolicy.Resolve(
            messagePosition,
            remainingBudget,
            attachment.TokenCount ?? 0,
            summaryTokenCount);
    }

    /// <summary>
    /// Every estimate in this class goes through the same worker service, so budget and part counts
    /// use the same scale.
    /// </summary>
    private int EstimateTextTokens(string text) => _workerAIService.EstimateTokens(text);

    /// <summary>
    /// Lightweight session-wide attachment catalog (Id, FileName), no BLOBs.
    /// </summary>
    private async Task<List<(int Id, string FileName)>> GetSessionAttachmentCatalogAsync(
        int sessionId, CancellationToken cancellationToken)
    {
        // Reads the rows for this session, sorted by ascending Id and capped at
        // SessionAttachmentCatalogMax rows.
        var rows = await Db.Set<GAIChatAttachment>().AsNoTracking()
            .Where(a => a.Message.SessionId == sessionId)
            .OrderBy(a => a.Id)
            .Take(SessionAttachmentCatalogMax)
            .Select(a => new { a.Id, a.FileName })
            .ToListAsync(cancellationToken);

        // Duplicate ids keep their first row, which is the one in Id order.
        return rows.DistinctBy(x => x.Id).Select(x => (x.Id, x.FileName)).ToList();
    }

    /// <summary>
    /// Example: three entries, maxItems 2, grounded ids [1] gives "[Attachment Catalog: Id=1,
    /// Name="a"; Id=2, Name="b" (NOT in context …); ... 1 more] Only the attachments without that
    /// marker may be read or quoted."
    /// </summary>
    internal static string FormatAttachmentCatalogReference(
        List<(int Id, string FileName)> catalog,
        int maxItems = 200,
        int[]? groundedChatAttachmentIds = null)
    {
        if (catalog == null || catalog.Count == 0)
            return "[Attachment Catalog: none]";

        var sb = new System.Text.StringBuilder();
        sb.Append("[Attachment Catalog: ");
        int shown = 0;
        bool anyNotInContext = false;
        foreach (var a in catalog)
        {
            // Stops after maxItems entries; the remainder is only counted in the "... N more"
            // suffix.
            if (shown >= maxItems) break;
            if (shown > 0) sb.Append("; ");
            sb.Append($"Id={a.Id}, Name=\"{a.FileName}\"");

            if (!IsChatAttachmentInScope(a.Id, groundedChatAttachmentIds))
            {
                sb.Append(" (NOT in context — unchecked by the user, not readable this turn)");
                anyNotInContext = true;
            }

            shown++;
        }
        if (catalog.Count > shown) sb.Append($"; ... {catalog.Count - shown} more");
        sb.Append(']');

        // The closing instruction appears only when at least one listed entry carries the marker;
        // entries beyond the cap are never checked.
        if (anyNotInContext)
            sb.Append(" Only the attachments without that marker may be read or quoted.");

        return sb.ToString();
    }

    /// <summary>
    /// Null means no restriction, so every attachment is in scope; an empty array puts none in
    /// scope.
    /// </summary>
    private static bool IsChatAttachmentInScope(int attachmentId, int[]? groundedChatAttachmentIds) =>
        groundedChatAttachmentIds is null || groundedChatAttachmentIds.Contains(attachmentId);

    /// <summary>
    /// Collects one tool call from streamed fragments; argument chunks are appended in arrival
    /// order until the call is complete.
    /// </summary>
    private sealed class StreamingToolCallBuilder
    {
        public string? Id { get; set; }
        public string? FunctionName { get; set; }
        public StringBuilder Arguments { get; } = new StringBuilder();
    }

    private sealed class ChatExecutionResult
    {
        public string AssistantContent { get; set; } = string.Empty;
        public List<ChatToolCallModel> ToolCalls { get; set; } = new List<ChatToolCallModel>();
        /// <summary>
        /// Stays "unknown" unless a deployment name is assigned.
        /// </summary>
        public string DeploymentName { get; set; } = "unknown";
    }

    /// <summary>
    /// A persisted message with its estimated token cost.
    /// </summary>
    private sealed class HistoryItem
    {
        /// <summary>
        /// Token cost is stored next to the message so it need not be estimated again.
        /// </summary>
        public ChatMessage Message { get; set; } = null!;
        public int Tokens { get; set; }
    }

    /// <summary>
    /// Tokens is the sum of the estimates for Parts, with 500 counted per image.
    /// </summary>
    private sealed class AttachmentResult
    {
        public int Tokens { get; set; }
        public List<ChatMessageContentPart> Parts { get; set; } = new List<ChatMessageContentPart>();
    }
}
