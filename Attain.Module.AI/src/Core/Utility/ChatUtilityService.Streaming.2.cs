/*
 * Turns stored chat rows into model input and runs the model loop that executes tool calls.
 * CallChatAsync streams one completion per step, appends the assistant message, runs each
 * requested tool through ExecuteToolCallAsync, and repeats until the model stops asking for tools
 * or the depth cap is hit. BuildConversationHistoryWithSlidingFidelityAsync walks the session
 * newest-first under a token budget. Through CalculateMessageTokensAsync,
 * ProcessAttachmentWithFidelityAsync and DetermineAttachmentFidelity, it shrinks older attachments
 * to summaries or references. The grounding selectors and the catalog formatter return fixed
 * prompt text that callers place into the system message.
 */
using System;
using System.ClientModel;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Extensions;
using Attain.Contract.Models;
using Attain.Module.AI.Configuration;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Contract.Components;
using Attain.Module.AI.Contract.DataModels;
using Attain.Module.AI.Contract.Enums;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Contract.Services;
using Attain.Module.AI.Contract.Services.Client;
using Attain.Module.AI.Core.Converters;
using Attain.Module.AI.Core.Tools;
using Attain.Module.AI.Core.Website;
using Attain.Module.AI.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using OpenAI.Chat;
namespace Attain.Module.AI.Core.Utility;
public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService {

    /// <summary>
    /// Runs one tool call and always appends exactly one tool message for it, found or not, so the
    /// model gets a reply to every call id it issued. Successful runs are also recorded in
    /// allToolCalls, which the caller later returns for saving.
    /// </summary>
    async Task ExecuteToolCallAsync(
        ChatToolCall toolCall,
        ChatCompletionRequest request,
        IProgressHandler progressHandler,
        List<ChatToolCallModel> allToolCalls,
        List<ChatMessage> messages,
        CancellationToken cancellationToken) {
        // Missing arguments become an empty JSON object, so the progress event and the tool itself
        // never receive null.
        var argumentsJson = toolCall.FunctionArguments?.ToString() ?? "{}";

        await progressHandler.ReportProgressAsync("tool_call", $"Executing tool: {toolCall.FunctionName}",
            new { FunctionName = toolCall.FunctionName, Arguments = argumentsJson });

        // Tools are matched by exact, case-sensitive name; if two registered tools share a name,
        // the first one in _chatTools wins.
        var tool = _chatTools.FirstOrDefault(t => t.Name == toolCall.FunctionName);
        TimeSpan executionTime = TimeSpan.Zero;
        string toolResult;

        if (tool != null) {
            // The request is applied to the tool before ExecuteAsync, because the tool runs later
            // in the same step.
            SetToolContext(tool, request);

            var sw = Stopwatch.StartNew();
            // Only the tool's own run is timed. The progress reports and the message append are
            // outside the measured span.
            toolResult = await tool.ExecuteAsync(argumentsJson);
            sw.Stop();
            executionTime = sw.Elapsed;

            // Recorded only when a tool was found. An unknown tool leaves no entry here, and its
            // Duration in the event below stays zero.
            allToolCalls.Add(new ChatToolCallModel {
                Id = toolCall.Id,
                Type = "function",
                FunctionName = toolCall.FunctionName,
                Arguments = argumentsJson,
                Result = toolResult,
                Duration = executionTime
            });
        }
        else {
            // This error text is sent back to the model as the tool result, so the turn continues
            // instead of throwing.
            toolResult = $"Error: Tool '{toolCall.FunctionName}' not found.";
        }

        // Cap the SSE event payload only; full toolResult goes back to the LLM.
        var eventData = toolResult != null && toolResult.Length > ToolResultEventLimit
            ? toolResult.Substring(0, ToolResultEventLimit)
            : toolResult;
        // ResultTruncated relies on Substring returning a new string only when it cuts. Example:
        // with a limit of 1000, a 1500-char result sends 1000 chars and reports true, while a
        // 900-char result is passed through as the same reference and reports false.
        await progressHandler.ReportProgressAsync("tool_result",
            $"Tool completed: {toolCall.FunctionName} ({executionTime.TotalSeconds:F2}s)",
            new {
                FunctionName = toolCall.FunctionName,
                DurationSeconds = executionTime.TotalSeconds,
                ToolCallId = toolCall.Id,
                Arguments = argumentsJson,
                Result = eventData,
                ResultTruncated = eventData != null && !ReferenceEquals(eventData, toolResult)
            });

        // The full, uncut result goes to the model. A null result from a tool is sent as an empty
        // string.
        messages.Add(ChatMessage.CreateToolMessage(toolCall.Id, toolResult ?? string.Empty));
    }
    /// <summary>
    /// Runs the model loop for one user turn: stream a reply and, if it asks for tools, execute
    /// them and call the model again with the grown message list. The messages list is changed in
    /// place, so the caller sees every assistant and tool message added here.
    /// </summary>
    async Task<ChatExecutionResult> CallChatAsync(List<ChatMessage> messages,
        ChatCompletionOptions chatCompletionOptions, ChatCompletionRequest request,
        CancellationToken cancellationToken) {
        // assistantContent holds only the latest step's text, while assembledContent joins the
        // text of every step; the result returns the joined text.
        string assistantContent = string.Empty;
        string assembledContent = string.Empty;
        List<ChatToolCallModel> allToolCalls = new();
        // This is the same list object as allToolCalls, so tool records added through it appear in
        // the returned result.
        var allToolCallsWithSequence = allToolCalls;

        bool moreSteps;
        int current_step = 0;
        // Stays "unknown" unless some step's client reports a non-blank deployment name. When
        // several steps do, the last one wins.
        string deploymentName = "unknown";

        do {
            // streaming
            ChatClient client = await _chatCompletionProvider.GetClientFromRequestAsync(request) as ChatClient;
            if (!string.IsNullOrWhiteSpace(client?.DeploymentName))
                deploymentName = client.DeploymentName;

            // The assembled messages list is sent on every call, so each step includes all earlier
            // assistant and tool messages.
            AsyncCollectionResult<StreamingChatCompletionUpdate>? response = client.CompleteChatStreamingAsync(messages, chatCompletionOptions, cancellationToken);

            // Assemble the streaming updates in a safe manner
            StreamingTurnResult turnResult = await ProcessStreamingResponseAsync(
                response,
                cancellationToken);
            // Example: step one streams "Let me check." and asks for a tool; step two streams
            // "Done." The returned content is "Let me check.Done.", with nothing in between.
            assistantContent = turnResult.Content;
            // The raw content, markup included, is what gets joined here; only the copy added to
            // messages is stripped.
            assembledContent += turnResult.Content;
            List<ChatToolCall> toolCalls = turnResult.ToolCalls;

            // Add the assistant's response to the conversation
            // Remove control-channel markup from the content before the message is
            // added to the conversation, so the next step does not see it echoed back.
            string prodContent = StripProductionContent(turnResult.Content);
            // Tool calls are attached to the assistant message so the tool messages that follow
            // can be matched to them by id.
            messages.Add(ChatMessage.CreateAssistantMessage(
                toolCalls: turnResult.ToolCalls,
                content: prodContent));

            // Check if the assistant wants to call functions
            if (turnResult.FinishReason == ChatFinishReason.ToolCalls && toolCalls.Any()) {
                // Sent once per step, before any tool in that step runs, with the number of calls
                // the model asked for.
                await _progressHandler.ReportProgressAsync(
                    "tools_detected",
                    $"Executing {toolCalls.Count} tool(s)...");

                // Execute each tool call
                foreach (var toolCall in toolCalls) {
                    // Tools run one after another in the order the model listed them, each adding
                    // its tool message before the next starts.
                    await ExecuteToolCallAsync(
                        toolCall,
                        request,
                        _progressHandler,
                        allToolCallsWithSequence,
                        messages,
                        cancellationToken);
                }
                // current_step counts only steps that ran tools. Once it reaches
                // MAX_TOOL_CALL_DEPTH the loop exits right after those tools run, with no further
                // model call for their results.
                moreSteps = true;
                current_step++;
            }
            else {
                // A finish reason other than ToolCalls ends the loop even if tool calls were
                // parsed, and so does ToolCalls with an empty list.
                moreSteps = false;
            }
        } while (moreSteps && current_step < ChatConstants.MAX_TOOL_CALL_DEPTH);
        // ToolCalls holds only calls whose tool was found and run, gathered across all steps.
        return new ChatExecutionResult {
            AssistantContent = assembledContent,
            ToolCalls = allToolCalls,
            DeploymentName = deploymentName
        };
    }
    /// <summary>
    /// Finds the highest-Id row whose role is exactly "user". Rows marked "dropped/user" are
    /// skipped by the equality test.
    /// </summary>
    async Task<int> GetLatestUserMessageIdAsync(int sessionId, CancellationToken cancellationToken) {
        var userMessageId = await Db.Set<GAIChatMessage>()
            .AsNoTracking()
            .Where(m => m.SessionId == sessionId && m.Role == "user")
            .OrderByDescending(m => m.Id)
            .Select(m => m.Id)
            .FirstOrDefaultAsync(cancellationToken);

        // FirstOrDefaultAsync on an int yields 0 when no user row exists, so an empty session ends
        // in this exception rather than in an Id of 0.
        if (userMessageId <= 0) {
            throw new InvalidOperationException(
                "Chat completion request must contain a valid MessageId for access logging.");
        }

        return userMessageId;
    }
    /// <summary>
    /// Stores the system prompt text for a session, reusing the stored row when the text has not
    /// changed since the last turn.
    /// </summary>
    async Task<GAIChatSystemPrompt> GetOrCreateSystemPromptEntityAsync(int sessionId, string systemPrompt, CancellationToken cancellationToken) {
        if (string.IsNullOrWhiteSpace(systemPrompt)) {
            throw new ArgumentException("System prompt must be provided.", nameof(systemPrompt));
        }

        // Only the newest stored prompt for the session is compared. Example: after prompts A then
        // B, sending A again creates a third row rather than reusing the first.
        var existing = await Db.Set<GAIChatSystemPrompt>()
            .Where(x => x.SessionId == sessionId)
            .OrderByDescending(x => x.Id)
            .FirstOrDefaultAsync(cancellationToken);

        // Ordinal comparison means any difference in case or whitespace counts as a new prompt.
        if (existing is not null
            && string.Equals(existing.Prompt, systemPrompt, StringComparison.Ordinal)) {
            return existing;
        }

        // The new row is saved at once, so its generated Id can be used by the access log that the
        // caller writes next.
        var promptEntity = new GAIChatSystemPrompt { SessionId = sessionId, Prompt = systemPrompt };
        Db.Set<GAIChatSystemPrompt>().Add(promptEntity);
        await Db.SaveChangesAsync(cancellationToken);
        return promptEntity;
    }
    /// <summary>
    /// Builds the model message list: the system message first, then as many of the newest session
    /// messages as fit the token budget, in chronological order.
    /// </summary>
    private async Task<List<ChatMessage>> BuildConversationHistoryWithSlidingFidelityAsync(int sessionId, string systemMessage, IProgressHandler progressHandler, CancellationToken cancellationToken = default, int[]? groundedChatAttachmentIds = null) {
        var conversationMessages = new List<ChatMessage>();

        // Start with system message
        conversationMessages.Add(ChatMessage.CreateSystemMessage(systemMessage));
        // The system message's estimated cost is taken from the budget first, so history gets only
        // what is left of MAX_LLM_CONTEXT.
        int remainingBudget = ChatConstants.MAX_LLM_CONTEXT;
        int baseTokens = EstimateTextTokens(systemMessage);
        remainingBudget -= baseTokens;

        // Get all session messages in chronological order
        var allMessages = await Db.Set<Attain.Module.AI.Storage.GAIChatMessage>().AsNoTracking()
            .Where(m => m.SessionId == sessionId)
            .OrderBy(m => m.CreatedDate)
            .ToArrayAsync(cancellationToken);

        // Every session row is loaded with no role filter, so each stored role reaches
        // CalculateMessageTokensAsync.
        int totalMessages = allMessages.Length;

        // Walks from newest to oldest. Position 0 is the newest message, so attachment fidelity
        // falls as the walk goes further back. Example: with 5 rows, i = 4 gives position 0 and i
        // = 0 gives position 4.
        for (int i = totalMessages - 1; i >= 0; i--) {
            var message = allMessages[i];

            // Calculate tokens for this message
            var messageData = await CalculateMessageTokensAsync(message, totalMessages - 1 - i, totalMessages, remainingBudget, groundedChatAttachmentIds);

            // Check if this message fits in the remaining budget
            if (messageData.Tokens > remainingBudget) {
                // Stop adding messages once the budget is exhausted
                break;
            }

            // Add message to conversation
            conversationMessages.Insert(1, messageData.Message);
            // Each message is inserted at index 1, just after the system message, so newest-first
            // walking still yields oldest-to-newest order. The loop breaks at the first message
            // that does not fit, so older, smaller messages are left out too.
            remainingBudget -= messageData.Tokens;
        }

        return conversationMessages;
    }
    /// <summary>
    /// Maps the Sources grounding mode to fixed prompt text; any other value yields an empty
    /// string.
    /// </summary>
    private static string SelectSourcesGroundingMessage(SourcesGroundingMode mode) {
        return mode switch {
            SourcesGroundingMode.ConstrainedToSources =>
                "You may only use information retrieved from the provided Sources.\n" +
                "You do not have access to records, signals, or external information.\n" +
                "If the answer cannot be found in the Sources, say so clearly.\n" +
                "Do not infer facts beyond what the Sources state.",
            SourcesGroundingMode.Open =>
                "You may use Sources, records, and other permitted tools to help the user.\n" +
                "Respect all access controls. Explain your reasoning when helpful.",
            _ => string.Empty
        };
    }
    /// <summary>
    /// Maps the Signals grounding mode to fixed prompt text; any value not listed yields an empty
    /// string.
    /// </summary>
    private static string SelectSignalsGroundingMessage(SignalsGroundingMode mode) {
        return mode switch {
            SignalsGroundingMode.ConstrainedToSignals =>
                "You must reason ONLY over the provided Signals.\n" +
                "Do not analyze or reinterpret Records or Sources beyond what is included in the Signal context.\n" +
                "Do not retrieve additional data.\n" +
                "If a question cannot be answered using the provided Signals, say so clearly.\n" +
                "Do not generate new Signals.",

            SignalsGroundingMode.TerminalExplanation =>
                "You are explaining a single AI-generated Signal.\n" +
                "Your response must be limited to explaining:\n" +
                "- Why the Signal was generated\n" +
                "- What underlying evidence caused it\n" +
                "- What structural condition triggered it\n\n" +
                "Do NOT:\n" +
                "- Generate new Signals\n" +
                "- Broaden analysis\n" +
                "- Propose unrelated recommendations\n" +
                "- Introduce additional records or sources not included\n\n" +
                "Stay strictly within the provided Signal context.",

            SignalsGroundingMode.Open =>
                "You may reason using provided Signals, Records, and Sources.\n" +
                "Signals represent AI-generated observations and should be treated as interpretive flags.\n" +
                "You may expand on them using provided context but do not generate new Signals unless explicitly asked.",

            _ => string.Empty
        };
    }

    /// <summary>
    /// Builds the per-turn grounding line for a workspace. Production workspaces are
    /// READ-ONLY.
    /// </summary>
    private static string SelectWorkspacesGroundingMessage(bool isProduction) {
        // The production text forbids edits only through the prompt; this method enforces nothing
        // itself.
        if (isProduction) {
            return "You are operating in a PRODUCTION workspace. This workspace is READ-ONLY.\n" +
                "You MUST NOT create, update, or delete any achievements or records.\n" +
                "If the user requests modifications, clearly explain that the production workspace is read-only and suggest switching to a draft workspace.\n" +
                "Focus on analysis, reporting, and reasoning about the current state of outcomes.";
        }

        // Returned for every non-production case, including when the caller cannot tell which kind
        // of workspace it is.
        return "You are operating in a DRAFT workspace where outcomes are actively being developed.\n" +
            "You may create, update, and delete achievements using the available workspace tools.\n" +
            "Always confirm destructive actions (deletions, status changes) with the user before executing.\n" +
            "Provide clear justification for any changes you propose.";
    }

    /// <summary>
    /// Empty for Extended mode. Every other mode gets the restriction text that tells the model
    /// attachments and extra Sources are not available.
    /// </summary>
    private static string SelectExtendedModeStatement(GroundingMode mode) {
        if (mode == GroundingMode.Extended) return string.Empty;
        return "## CONTEXT LIMITATIONS\n\n" +
            "You are operating in a restricted context.\n" +
            "You do NOT have access to:\n" +
            "- File attachments uploaded by the user\n" +
            "- Additional Sources beyond those already provided\n\n" +
            "Do not suggest, request, or imply that the user can add attachments or select sources in this session.\n" +
            "Work strictly within the provided context.";
    }

    /// <summary>
    /// Pairs a built message with the tokens it was estimated to cost, so the history builder can
    /// check it against the budget.
    /// </summary>
    private sealed class HistoryItem {
        public ChatMessage Message { get; set; } = null!;
        public int Tokens { get; set; }
    }

    /// <summary>
    /// Holds the parts built for one attachment and their estimated cost, which the caller adds to
    /// the message total.
    /// </summary>
    private sealed class AttachmentResult {
        public List<ChatMessageContentPart> Parts { get; set; } = new();
        public int Tokens { get; set; }
    }

    /// <summary>
    /// Turns one stored row into a model message and estimates its cost. Only the roles "user" and
    /// "assistant" get special handling; every other role string goes to the final fallback.
    /// </summary>
    private async Task<HistoryItem> CalculateMessageTokensAsync(GAIChatMessage message, int messagePosition, int totalMessages, int remainingBudget,
        int[]? groundedChatAttachmentIds = null) {

        if (message.Role == "user") {
            var parts = new List<ChatMessageContentPart>();

            // Add text content
            var textContent = message.Content ?? string.Empty;
            parts.Add(ChatMessageContentPart.CreateTextPart(textContent));
            int tokens = EstimateTextTokens(textContent);

            // Process attachments
            if (message.Attachments?.Any() == true) {
                // The file list names every attachment, including unchecked ones, so the model can
                // refer to each by Id.
                var attachmentInfo = $"\n[User attached {message.Attachments.Count} file(s): {string.Join(", ", message.Attachments.Select(a => $"{a.FileName} (ID={a.Id})"))}]";
                parts.Add(ChatMessageContentPart.CreateTextPart(attachmentInfo));
                tokens += EstimateTextTokens(attachmentInfo);

                foreach (var attachment in message.Attachments) {
                    // Per-attachment grounding context: an attachment the user
                    // has unchecked in the Context panel has its content kept
                    // out of the LLM context. Leave a visible marker so the
                    // model knows it is unavailable rather than content lost
                    // to the token budget.
                    if (!IsChatAttachmentInScope(attachment.Id, groundedChatAttachmentIds)) {
                        // The marker's own tokens are still counted, though the attachment content
                        // is not.
                        var excluded = $"\n[Attachment {attachment.FileName} (ID={attachment.Id}) is NOT in the user's current context — the user unchecked it in the Context panel. Its content is unavailable this turn: do not answer from it, and say it is unchecked if the user asks about it.]";
                        parts.Add(ChatMessageContentPart.CreateTextPart(excluded));
                        tokens += EstimateTextTokens(excluded);
                        continue;
                    }

                    // The budget passed on is reduced by what this message has used so far. Later
                    // attachments in the same message therefore see less room and may drop to a
                    // summary or reference.
                    var attachmentResult = await ProcessAttachmentWithFidelityAsync(attachment, messagePosition, totalMessages, remainingBudget - tokens);
                    parts.AddRange(attachmentResult.Parts);
                    tokens += attachmentResult.Tokens;
                }
            }

            return new HistoryItem {
                Message = ChatMessage.CreateUserMessage(parts),
                Tokens = tokens
            };
        }
        else if (message.Role == "assistant") {
            // For assistant messages, add content and tool calls
            var content = message.Content ?? string.Empty;
            // Assistant history is rebuilt from stored text plus a text summary of each tool call;
            // no structured tool-call objects are replayed to the model.
            var parts = new List<ChatMessageContentPart>(1) { ChatMessageContentPart.CreateTextPart(content) };
            var messageTokens = EstimateTextTokens(content);

            if (message.ToolCalls?.Count > 0) {
                foreach (var toolCall in message.ToolCalls) {
                    bool partialResponse = false;
                    // SYSTEM_MESSAGE_RESERVE is used here as a character cap. Results longer than
                    // it are cut and marked "...[truncated]", except for the three named tools,
                    // whose results always go in full.
                    var truncatedResult = toolCall.Result ?? string.Empty;

                    // Truncate large tool results for context efficiency.
                    // Skip truncation for tools that benefit from full DB schema details.
                    if (truncatedResult.Length > SYSTEM_MESSAGE_RESERVE
                        && toolCall.FunctionName != "generate_outcome_map"
                        && toolCall.FunctionName != "generate_organization_map"
                        && toolCall.FunctionName != "database_schema") {

                        partialResponse = true;
                        truncatedResult = toolCall.Result!.Substring(0, SYSTEM_MESSAGE_RESERVE) + "...[truncated]";
                    }
                    // The "FULL" or "PARTIAL" label is written only when arguments are present.
                    // With no arguments, the header closes and the result follows without a label.
                    System.Text.StringBuilder toolCallValue = new System.Text.StringBuilder($"\n[Tool call - func: {toolCall.FunctionName}, result size: {truncatedResult.Length} chars");
                    if (!string.IsNullOrEmpty(toolCall.Arguments)) {
                        toolCallValue.Append($", args: {toolCall.Arguments}]\n\n{(partialResponse ? "PARTIAL" : "FULL")} RESULT:\n");
                    }
                    else {
                        toolCallValue.Append("]\n\n");
                    }
                    toolCallValue.Append(truncatedResult);
                    string toolCallSummary = toolCallValue.ToString();
                    parts.Add(ChatMessageContentPart.CreateTextPart(toolCallSummary));
                    messageTokens += EstimateTextTokens(toolCallSummary);
                }
            }

            return new HistoryItem {
                Message = ChatMessage.CreateAssistantMessage(parts),
                Tokens = messageTokens
            };
        }

        // Fallback for other roles (e.g., system, function-related messages).
        var otherContent = message.Content ?? string.Empty;
        // Any other role, including prefixed ones, is sent as a plain user message with its text
        // only; attachments and tool calls are not included.
        return new HistoryItem {
            Message = ChatMessage.CreateUserMessage(otherContent),
            Tokens = EstimateTextTokens(otherContent)
        };
    }
  
    /// <summary>
    /// Chooses how one attachment appears in the prompt. Pre-parsed text comes first and is cut
    /// down by fidelity; images go next; then come registered converters, and raw text is the last
    /// resort.
    /// </summary>
    private async Task<AttachmentResult> ProcessAttachmentWithFidelityAsync(GAIChatAttachment attachment, int messagePosition, int totalMessages, int remainingBudget) {
        // Check if we have pre-parsed content (preferred for tokenized data)

        List<ChatMessageContentPart> parts = new List<ChatMessageContentPart>();
        int tokens = 0;

        // The content type is lowercased once, so the image prefix test and the converter match
        // are case-insensitive on the content type.
        var ct = (attachment.ContentType ?? string.Empty).ToLowerInvariant();

        // Parsed content takes priority even for images, so an image with parsed text is sent as
        // text, not as an image.
        if (attachment.ParsedAt.HasValue && !string.IsNullOrEmpty(attachment.ParsedContent)) {
            // Determine fidelity level based on position and available budget
            var fidelityLevel = DetermineAttachmentFidelity(messagePosition, totalMessages, remainingBudget, attachment);

            string contentToInclude;
            switch (fidelityLevel) {
                case AttachmentFidelityLevel.Full:
                    contentToInclude = attachment.ParsedContent!;
                    Log.Info($"Attachment {attachment.Id} ({attachment.FileName}): Using FULL content ({attachment.TokenCount} tokens)");
                    break;

                case AttachmentFidelityLevel.Summary:
                    // With no stored summary, the Summary level falls back to the same reference
                    // line that ReferenceOnly uses.
                    contentToInclude = attachment.ContentSummary
                        ?? $"[Attachment content not included due to token limits: {attachment.FileName} (ID={attachment.Id}), {attachment.TokenCount} tokens]";
                    var summaryTokens = EstimateTextTokens(contentToInclude);
                    Log.Info($"Attachment {attachment.Id} ({attachment.FileName}): Using SUMMARY ({summaryTokens} tokens, original: {attachment.TokenCount})");
                    break;

                case AttachmentFidelityLevel.ReferenceOnly:
                    contentToInclude = $"[Attachment content not included due to token limits: {attachment.FileName} (ID={attachment.Id}), {attachment.TokenCount} tokens]";
                    Log.Info($"Attachment {attachment.Id} ({attachment.FileName}): Using REFERENCE ONLY");
                    break;

                default:
                    contentToInclude = attachment.ContentSummary!;
                    break;
            }

            parts.Add(ChatMessageContentPart.CreateTextPart(contentToInclude));
            tokens += EstimateTextTokens(contentToInclude);
        }
        // Try to process as image
        else if (ct.StartsWith("image/") && attachment.Data is { Length: > 0 }) {
            // Convert non-standard image formats to PNG
            var imageType = ct.Replace("image/", string.Empty);
            // Only png, jpeg and jpg pass through as they are; every other image subtype is
            // converted to PNG first.
            var isStandardImageFormat = imageType == "png" || imageType == "jpeg" || imageType == "jpg";

            if (!isStandardImageFormat) {
                try {
                    // The converted bytes and type are written back to the attachment object, so
                    // they are used for the image part built below.
                    attachment.Data = ImageMagickToPngConverter.ConvertImageToPng(attachment.Data);
                    attachment.ContentType = "image/png";
                }
                catch (Exception ex) {
                    Log.Warning($"Failed to convert image attachment {attachment.Id} to PNG: {ex.Message}");
                    // Continue with original image data
                }
            }

            var imagePart = ChatMessageContentPart.CreateImagePart(new BinaryData(attachment.Data), attachment.ContentType ?? "image/png", ChatImageDetailLevel.Auto);
            parts.Add(imagePart);
            // Images are counted at a flat 500 tokens whatever their size, and without a fidelity
            // check against the budget.
            tokens += 500; // Estimated tokens for image processing
        }
        else {
            // Try to convert using available converters
            var ext = Path.GetExtension(attachment.FileName)?.TrimStart('.') ?? string.Empty;
            // The header line describes the file. It is passed to converters and used as fallback
            // text when nothing else can be produced.
            var info = $"\n[Attachment: {attachment.FileName}, ContentType: {attachment.ContentType}, Size: {attachment.Size} bytes]\n";

            bool converted = false;
            // A converter qualifies by file extension or by content type. Converters are tried in
            // registration order, and the first one that returns a non-empty result wins.
            var converters = _availableConverters
                .Where(c => c.SupportedFileTypes.Contains(ext) || c.SupportedContentTypes.Contains(ct))
                .ToList();

            foreach (var converter in converters) {
                var result = await converter.ConvertAsync(attachment, info);
                if (result != null && result.Any()) {

                    // If the converter returned no text at all (for example, only images), the
                    // header line is added so the model still learns the file's name and type.
                    if (!result.Any(p => !string.IsNullOrEmpty(p.Text))) {
                        parts.Add(ChatMessageContentPart.CreateTextPart(info));
                        tokens += EstimateTextTokens(info);
                    }

                    // Union appends the converter's parts after any header and drops parts it
                    // treats as duplicates by default equality.
                    parts = parts.Union(result).ToList();
                    converted = true;

                    // Estimate tokens for converted content
                    foreach (var part in result) {
                        if (part.Text != null) {
                            tokens += EstimateTextTokens(part.Text);
                        }
                        else if (part.ImageBytes != null) {
                            tokens += 500; // Images are more token-expensive
                        }
                    }
                    // Later converters are not tried once one succeeds, even if they also match.
                    break;
                }
            }

            if (!converted) {
                // Fallback: Add raw content as text
                if (attachment.Data != null && attachment.Data.Length > 0) {
                    try {
                        // With no converter result, the raw bytes are decoded as UTF-8 and sent as
                        // text whatever the file type.
                        var content = System.Text.Encoding.UTF8.GetString(attachment.Data);
                        parts.Add(ChatMessageContentPart.CreateTextPart(content));
                        tokens += EstimateTextTokens(content);
                    }
                    catch {
                        // If text conversion fails, just add the info
                        parts.Add(ChatMessageContentPart.CreateTextPart(info));
                        tokens += EstimateTextTokens(info);
                    }
                }
                else {
                    parts.Add(ChatMessageContentPart.CreateTextPart(info));
                    tokens += EstimateTextTokens(info);
                }
            }
        }

        return new AttachmentResult {
            Parts = parts,
            Tokens = tokens
        };
    }

    /// <summary>
    /// Picks Full, Summary or ReferenceOnly from how recent the message is and how much budget
    /// remains. An attachment with no TokenCount is treated as 0 tokens, so it easily qualifies for
    /// Full.
    /// </summary>
    private AttachmentFidelityLevel DetermineAttachmentFidelity(int messagePosition, int totalMessages, int remainingBudget, GAIChatAttachment attachment) {
        var attachmentTokens = attachment.TokenCount ?? 0;
        var summaryTokens = EstimateTextTokens(attachment.ContentSummary ?? string.Empty);

        // Most recent message gets full fidelity
        if (messagePosition == 0) {
            // Example: with 10,000 tokens left, a 4,000-token attachment on the newest message
            // gets Full (4,000 ≤ 5,000). A 6,000-token one gets Summary if its summary fits in
            // 10,000.
            if (attachmentTokens <= remainingBudget * 0.5) // Use up to 50% of remaining budget for latest message
                return AttachmentFidelityLevel.Full;
            else if (summaryTokens <= remainingBudget)
                return AttachmentFidelityLevel.Summary;
            else
                return AttachmentFidelityLevel.ReferenceOnly;
        }
        // Recent messages (positions 1-5) get preferential treatment for small attachments
        else if (messagePosition <= 5) {
            // Positions 1 to 5 get Full only if the attachment is under SMALL_ATTACHMENT_THRESHOLD
            // and fits the whole remaining budget.
            if (attachmentTokens < SMALL_ATTACHMENT_THRESHOLD && attachmentTokens <= remainingBudget)
                return AttachmentFidelityLevel.Full;
            else if (summaryTokens <= remainingBudget)
                return AttachmentFidelityLevel.Summary;
            else
                return AttachmentFidelityLevel.ReferenceOnly;
        }
        // Older messages get summaries or references only
        else {
            // From position 6 on, full content is never used, however small the attachment.
            if (summaryTokens <= remainingBudget)
                return AttachmentFidelityLevel.Summary;
            else
                return AttachmentFidelityLevel.ReferenceOnly;
        }
    }

    /// <summary>
    /// Returns the heuristic token estimate for the given text.
    /// </summary>
    private int EstimateTextTokens(string text) {
        // Every estimate in this file goes through this one call, so budget checks and reported
        // sizes share one heuristic.
        return _workerAIService.EstimateTokens(text, null);
    }

    /// <summary>
    /// Lists every attachment of the session as Id and file name pairs, for use in the catalog
    /// text.
    /// </summary>
    async Task<List<(int Id, string Name)>> GetSessionAttachmentCatalogAsync(int sessionId, CancellationToken cancellationToken) {
        var attachments = await Db.GetAttachmentsAsync(sessionId, 0, cancellationToken);
        return attachments.Select(x => (x.Id, x.FileName)).ToList();
    }

    /// <summary>
    /// Formats the catalog as a single line of text for the prompt, marking any attachment the user
    /// has unchecked.
    /// </summary>
    internal static string FormatAttachmentCatalogReference(List<(int Id, string Name)> catalog, int maxItems = 200,
        int[]? groundedChatAttachmentIds = null) {
        // A null or empty catalog still yields an explicit "none" entry rather than an empty
        // string.
        if (catalog is null || catalog.Count == 0) return "[Attachment Catalog: none]";
        var sb = new System.Text.StringBuilder("[Attachment Catalog: ");
        int emitted = 0;
        bool anyExcluded = false;
        foreach (var item in catalog) {
            // Example: 250 entries with maxItems 200 print the first 200 and end with "; ... 50
            // more". The unprinted entries are never checked for the unchecked marker.
            if (emitted >= maxItems) break;
            if (emitted > 0) sb.Append("; ");
            sb.Append($"Id={item.Id}, Name=\"{item.Name}\"");
            if (!IsChatAttachmentInScope(item.Id, groundedChatAttachmentIds)) {
                sb.Append(" (NOT in context — unchecked by the user, not readable this turn)");
                anyExcluded = true;
            }
            emitted++;
        }
        // catalog.Count minus emitted counts only the entries cut off by maxItems.
        if (catalog.Count > emitted) sb.Append($"; ... {catalog.Count - emitted} more");
        sb.Append(']');
        // The closing sentence is added only when at least one printed entry was marked.
        if (anyExcluded) {
            sb.Append(" Only the attachments without that marker may be read or quoted.");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Whether a chat attachment is within the user's current context
    /// selection. A null <paramref name="groundedChatAttachmentIds"/> means
    /// "no per-attachment selection applied" — every on-file attachment is
    /// in scope.
    /// </summary>
    static bool IsChatAttachmentInScope(int attachmentId, int[]? groundedChatAttachmentIds) =>
        groundedChatAttachmentIds is null || groundedChatAttachmentIds.Contains(attachmentId);

    /// <summary>
    /// What one streamed step produced: its text, the tool calls parsed from it, and the finish
    /// reason.
    /// </summary>
    private sealed class StreamingTurnResult {
        public List<ChatToolCall> ToolCalls { get; init; }
        public ChatFinishReason? FinishReason { get; init; }
        public string Content { get; init; } = string.Empty;
    }

    /// <summary>
    /// Collects one tool call's id, name and argument fragments as they arrive across streamed
    /// updates.
    /// </summary>
    private sealed class StreamingToolCallBuilder {
        public string? Id { get; set; }
        public string? FunctionName { get; set; }
        public StringBuilder Arguments { get; } = new();
    }

    /// <summary>
    /// The result of the whole model loop: the joined text of all steps, the tools that were run,
    /// and the deployment name reported by the client.
    /// </summary>
    private sealed class ChatExecutionResult {
        public string AssistantContent { get; set; } = string.Empty;
        public List<ChatToolCallModel> ToolCalls { get; set; } = new();
        public string DeploymentName { get; set; } = "unknown";
    }
}
