/*
 * The services the chat utility works with (tools, worker AI, licences, attachment converters,
 * the core utility services, read when a turn carries Attain attachments, and, where one is
 * registered, the web fetch service), the limits its turns
 * use, and the members its other pieces call that no piece declares: the Attain attachment note,
 * the grounding sections of the system message, and the chat attachment uploads.
 */
using System.Text;
using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Contract.Services;
using Attain.Module.AI.Core.Converters;
using Attain.Module.AI.Core.Tools;
using Attain.Module.AI.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using OpenAI.Chat;

namespace Attain.Module.AI.Core.Utility;

public partial class ChatUtilityService
{
    /// <summary>Characters of a tool result sent in the tool_result progress event; the model gets the full result.</summary>
    private const int ToolResultEventLimit = 4000;

    /// <summary>Tokens of conversation (system message included) a turn may send to the model.</summary>
    private const int AVAILABLE_BUDGET = 100000;

    /// <summary>Characters of a stored tool result replayed in the history (the map and schema tools keep theirs whole).</summary>
    private const int SYSTEM_MESSAGE_RESERVE = 8000;

    /// <summary>Rows read for the session attachment catalog.</summary>
    private const int SessionAttachmentCatalogMax = 1000;

    /// <summary>The system message used when none was built.</summary>
    private const string BasicSystemMessage = "You are the Attain assistant. Answer the user's questions about their Attain data clearly and accurately.";

    private readonly IEnumerable<IChatTool> _chatTools;
    private readonly IWorkerAIService _workerAIService;
    private readonly ILicensesUtilityService _licensesUtilityService;
    private readonly IEnumerable<IChatMessageContentPartConverter> _availableConverters;
    private readonly IUtilityServices _utilityServices;
    private readonly IEnumerable<IWebFetchService> _webFetchServices;

    public ChatUtilityService(AiCoreDependencies coreDependencies,
        IEnumerable<IChatTool> chatTools,
        IWorkerAIService workerAIService,
        ILicensesUtilityService licensesUtilityService,
        IEnumerable<IChatMessageContentPartConverter> availableConverters,
        IUtilityServices utilityServices,
        IEnumerable<IWebFetchService> webFetchServices)
        : base(coreDependencies)
    {
        _chatTools = chatTools;
        _workerAIService = workerAIService;
        _licensesUtilityService = licensesUtilityService;
        _availableConverters = availableConverters;
        _utilityServices = utilityServices;
        _webFetchServices = webFetchServices;
    }

    /// <summary>
    /// Reads the Attain attachments the user selected for this turn (stored files and hyperlinks)
    /// and inserts their text as one system note before the latest user message.
    /// </summary>
    private async Task InsertAttainAttachmentsAsync(List<ChatMessage> messages, List<int> attainAttachmentIds)
    {
        if (attainAttachmentIds == null || attainAttachmentIds.Count == 0)
            return;

        var files = new List<AttainAttachmentComposer.AttachmentText>();
        var fetch = _webFetchServices.FirstOrDefault();
        foreach (var model in _utilityServices.Attachments.GetForGrounding(attainAttachmentIds.ToArray()))
        {
            if (AttainHyperlinkReader.IsHyperlink(model))
            {
                files.Add(fetch != null
                    ? await new AttainHyperlinkReader(fetch, Log).ReadAsync(model)
                    : new AttainAttachmentComposer.AttachmentText(model.Title, model.Link, $"(hyperlink {model.Link}; its page could not be read here)"));
                continue;
            }

            string text = null;
            if (!string.IsNullOrEmpty(model.Data))
            {
                try
                {
                    text = await ExtractAttachmentTextAsync(model.Link, model.MimeType, Convert.FromBase64String(model.Data));
                }
                catch (FormatException)
                {
                    Log.Warning($"Attain attachment #{model.Id} content could not be decoded.");
                }
            }

            files.Add(new AttainAttachmentComposer.AttachmentText(model.Title, model.Link, text ?? "(no readable text content)"));
        }

        AttainAttachmentComposer.InsertNote(messages, AttainAttachmentComposer.BuildNote(files));
    }

    /// <summary>Text of a file: the first converter that yields text, else the bytes decoded as text, else null.</summary>
    private async Task<string> ExtractAttachmentTextAsync(string fileName, string contentType, byte[] bytes)
    {
        var ext = Path.GetExtension(fileName)?.TrimStart('.').ToLowerInvariant() ?? string.Empty;
        var mime = contentType?.ToLowerInvariant() ?? string.Empty;
        foreach (var converter in _availableConverters.Where(c => c.SupportedFileTypes.Contains(ext) || c.SupportedContentTypes.Contains(mime)))
        {
            try
            {
                var carrier = new GAIChatAttachment { FileName = fileName ?? ("attachment." + ext), ContentType = contentType, Data = bytes, Size = bytes.Length };
                var parts = await converter.ConvertAsync(carrier, string.Empty);
                var extracted = parts == null ? null : string.Join("\n", parts.Where(p => !string.IsNullOrEmpty(p.Text)).Select(p => p.Text));
                if (!string.IsNullOrWhiteSpace(extracted))
                    return extracted;
            }
            catch (Exception ex)
            {
                Log.Warning($"Converter {converter.GetType().Name} failed on '{fileName}': {ex.Message}");
            }
        }

        return AttachmentTextDecoder.TryDecodeText(bytes, out var text) ? text : null;
    }

    /// <summary>Fills the sources grounding macros of the system message.</summary>
    private Task<string> InsertSourcesGroundingAsync(string message, SourcesGroundingModel grounding, string userMessage,
        GroundingMode mode, CancellationToken cancellationToken)
    {
        var sources = string.Join(", ", grounding.SourceIds);
        return Task.FromResult(message
            .Replace("{SourcesGroundingStatement}", SelectSourcesGroundingMessage(grounding.Mode), StringComparison.Ordinal)
            .Replace("{SourcesGroundingMode}", grounding.Mode.ToString(), StringComparison.Ordinal)
            .Replace("{ExtendedModeStatement}", SelectExtendedModeStatement(mode), StringComparison.Ordinal)
            .Replace("{AcceptedSourcesSummaries}", $"Sources selected for this chat (ids): {sources}. Read them with the source tools.", StringComparison.Ordinal));
    }

    /// <summary>Fills the signals grounding macros of the system message.</summary>
    private string InsertSignalsGrounding(string message, SignalsGroundingModel grounding, string userMessage, GroundingMode mode)
    {
        return message
            .Replace("{SignalsGroundingStatement}", SelectSignalsGroundingMessage(grounding.Mode), StringComparison.Ordinal)
            .Replace("{ExtendedModeStatement}", SelectExtendedModeStatement(mode), StringComparison.Ordinal)
            .Replace("{CurrentSignalsContext}", $"Signals selected for this chat (ids): {string.Join(", ", grounding.SignalIds)}.", StringComparison.Ordinal);
    }

    /// <summary>Fills the workspace grounding macros of the system message from the workspace row.</summary>
    private async Task<string> InsertWorkspacesGroundingAsync(string message, WorkspacesGroundingModel grounding,
        GroundingMode mode, CancellationToken cancellationToken)
    {
        var workspace = await Db.Set<CORWorkspace>().AsNoTracking()
            .FirstOrDefaultAsync(w => w.Id == grounding.WorkspaceId, cancellationToken);
        var context = workspace == null
            ? $"Workspace id: {grounding.WorkspaceId} (not found)."
            : $"Workspace id: {workspace.Id}\nTitle: {workspace.Title}\nProduction: {(workspace.Production ? "yes" : "no")}";
        return message
            .Replace("{WorkspacesGroundingStatement}", SelectWorkspacesGroundingMessage(workspace?.Production ?? false), StringComparison.Ordinal)
            .Replace("{ExtendedModeStatement}", SelectExtendedModeStatement(mode), StringComparison.Ordinal)
            .Replace("{CurrentWorkspaceContext}", context, StringComparison.Ordinal);
    }

    /// <summary>Stores a file on a message of a session the caller may use and parses its text.</summary>
    public async Task<ChatAttachmentParsedModel> UploadAttachmentAsync(int messageId, string fileName, string contentType, byte[] data,
        IProgressHandler progressHandler, CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var message = await Db.Set<GAIChatMessage>().FirstOrDefaultAsync(m => m.Id == messageId, cancellationToken)
            ?? throw new InvalidOperationException("Chat message not found.");
        var session = await Db.Set<GAIChatSession>().FirstOrDefaultAsync(s => s.Id == message.SessionId, cancellationToken)
            ?? throw new InvalidOperationException("Chat session not found.");
        await GetRoleInSessionAsync(session, acc, cancellationToken);

        var attachment = await StoreAttachmentAsync(messageId, fileName, contentType, data, progressHandler, cancellationToken);
        return await ParseAttachmentAsync(attachment, progressHandler, cancellationToken);
    }

    /// <summary>Stores a file on a new user message of the session, reports it stored, then parses its text.</summary>
    public async Task<ChatAttachmentParsedModel> UploadSessionAttachmentAsync(int sessionId, string fileName, string contentType, byte[] data,
        IProgressHandler progressHandler, Func<ChatAttachmentParsedModel, Task> onStored = null, CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var session = await Db.Set<GAIChatSession>().FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken)
            ?? throw new InvalidOperationException("Chat session not found.");
        await GetRoleInSessionAsync(session, acc, cancellationToken);

        var message = new GAIChatMessage { SessionId = sessionId, Role = "user", Content = string.Empty, Timestamp = DateTime.UtcNow };
        Db.Set<GAIChatMessage>().Add(message);
        await Db.SaveChangesAsync(cancellationToken);

        var attachment = await StoreAttachmentAsync(message.Id, fileName, contentType, data, progressHandler, cancellationToken);
        if (onStored != null)
            await onStored(ToParsedModel(attachment));
        return await ParseAttachmentAsync(attachment, progressHandler, cancellationToken);
    }

    /// <summary>
    /// Stores the files sent with a turn on its user message (creating the session and the message
    /// when the request has none yet) and puts them in the turn's attachment scope.
    /// </summary>
    public async Task<ChatCompletionRequest> ProcessAttachmentsAsync(ChatCompletionRequest request, IList<ChatAttachmentUpload> files,
        IProgressHandler progressHandler, CancellationToken cancellationToken = default)
    {
        if (files == null || files.Count == 0)
            return request;

        var session = await GetOrCreateChatSessionAsync(request, progressHandler, cancellationToken);
        if (!request.MessageId.HasValue)
        {
            var message = new GAIChatMessage { SessionId = session.Id, Role = "user", Content = request.Message, Timestamp = DateTime.UtcNow };
            Db.Set<GAIChatMessage>().Add(message);
            await Db.SaveChangesAsync(cancellationToken);
            request.MessageId = message.Id;
        }

        foreach (var file in files)
        {
            var attachment = await StoreAttachmentAsync(request.MessageId.Value, file.FileName, file.ContentType, file.Data, progressHandler, cancellationToken);
            var parsed = await ParseAttachmentAsync(attachment, progressHandler, cancellationToken);
            request.Attachments.Add(parsed);
            if (request.ChatAttachmentIds != null)
                request.ChatAttachmentIds.Add(parsed.Id);
        }

        return request;
    }

    private async Task<GAIChatAttachment> StoreAttachmentAsync(int messageId, string fileName, string contentType, byte[] data,
        IProgressHandler progressHandler, CancellationToken cancellationToken)
    {
        if (data == null || data.Length == 0)
            throw new ArgumentException("No file content.", nameof(data));

        var attachment = new GAIChatAttachment
        {
            MessageId = messageId,
            FileName = fileName ?? "attachment",
            ContentType = contentType ?? "application/octet-stream",
            Data = data,
            Size = data.Length
        };
        Db.Set<GAIChatAttachment>().Add(attachment);
        await Db.SaveChangesAsync(cancellationToken);
        await progressHandler.ReportProgressAsync("info", $"Stored attachment {attachment.FileName}.", new { attachment.Id, attachment.MessageId });
        return attachment;
    }

    /// <summary>
    /// Extracts the text of a stored file and keeps it on the row; a file without text (an image)
    /// stays unparsed and is sent to the model as it is.
    /// </summary>
    private async Task<ChatAttachmentParsedModel> ParseAttachmentAsync(GAIChatAttachment attachment,
        IProgressHandler progressHandler, CancellationToken cancellationToken)
    {
        await progressHandler.ReportProgressAsync("info", $"Parsing attachment {attachment.FileName}.", new { attachment.Id });
        var text = (attachment.ContentType ?? string.Empty).StartsWith("image/", StringComparison.OrdinalIgnoreCase)
            ? null
            : await ExtractAttachmentTextAsync(attachment.FileName, attachment.ContentType, attachment.Data);
        if (!string.IsNullOrEmpty(text))
        {
            attachment.ParsedContent = text;
            attachment.TokenCount = EstimateTextTokens(text);
            attachment.ParsedAt = DateTime.UtcNow;
            await Db.SaveChangesAsync(cancellationToken);
        }

        var parsed = ToParsedModel(attachment);
        await progressHandler.ReportProgressAsync("attachment", $"Attachment {attachment.FileName} ready.", parsed);
        return parsed;
    }

    private static ChatAttachmentParsedModel ToParsedModel(GAIChatAttachment attachment) => new()
    {
        Id = attachment.Id,
        MessageId = attachment.MessageId,
        FileName = attachment.FileName,
        ContentType = attachment.ContentType,
        Size = attachment.Size,
        ParsedContent = attachment.ParsedContent,
        TokenCount = attachment.TokenCount,
        ContentSummary = attachment.ContentSummary,
        ChunksMetadata = attachment.ChunksMetadata,
        ParsedAt = attachment.ParsedAt,
        ExtractedImageCount = attachment.ExtractedImageCount,
        ImagesIncludedInContext = attachment.ImagesIncludedInContext,
        ImageMetadata = attachment.ImageMetadata
    };
}
