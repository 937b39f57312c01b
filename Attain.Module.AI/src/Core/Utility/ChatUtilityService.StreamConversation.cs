/*
 * Runs one streamed chat turn for a session: it validates the request, loads the first chat
 * setting and the session, and requires a write-capable role. It then prepares the user message in
 * one of three modes: regenerate, edit, or a plain new turn. Next it builds the system prompt and
 * history, streams the completion, and saves the assistant reply, the system prompt and an access
 * log row. request.MessageId is the state the steps share: each mode sets it, and the access log
 * refuses to be written without it. Any failure except cancellation is reported to the progress
 * handler as "error" and rethrown.
 */
#region

using System.Linq.Expressions;
using System.Net.Http.Headers;
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;
using Attain.Module.Sources.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OpenAI;
using OpenAI.Chat;

#endregion

namespace Attain.Module.AI.Core.Utility;

public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService
{
    /// <inheritdoc />
    public async Task StreamConversationAsync(ChatCompletionRequest request,
        IProgressHandler progressHandler,
        CancellationToken cancellationToken)
    {
        // Both modes replace request.MessageId with a different existing row, so allowing both
        // would leave the anchor ambiguous.
        if (request.RegenerateFromMessageId.HasValue && request.EditMessageId.HasValue)
            throw new ArgumentException(
                "RegenerateFromMessageId and EditMessageId are mutually exclusive.",
                nameof(request));

        var isRegenerate = request.RegenerateFromMessageId.HasValue;
        var isEdit = request.EditMessageId.HasValue;
        // Only regenerate may arrive without text, because it replaces request.Message with stored
        // content. Edit still needs text, since that text overwrites the stored message.
        if (!isRegenerate && string.IsNullOrWhiteSpace(request.Message))
            throw new ArgumentException(
                "Message cannot be empty.",
                nameof(request));

        // Declared outside the try so the catch block can report it; it stays 0 when the failure
        // happens before the estimate is computed.
        Int32 estimatedInputTokens = 0;

        try
        {
            // Load AI chat settings first.
            var aiSetting = await Db.Set<GAIChatSetting>()
                .AsNoTracking()
                .OrderBy(x => x.Id)
                .FirstOrDefaultAsync(cancellationToken);
            // Only the setting row with the lowest Id is used; an empty table fails the whole
            // turn.
            if (aiSetting is null)
                throw new InvalidOperationException("Chat settings not found.");

            // Load or create chat session.
            var session = await GetOrCreateChatSessionAsync(request, progressHandler, cancellationToken);

            // Only roles with write access may post to the session.
            if (session.Role is not (Role.Owner or Role.Collaborator))
            {
                // The client gets this explicit message first; the throw below then reaches the
                // general catch, which reports "error" again with the exception text.
                await progressHandler.ReportProgressAsync("error",
                    "You do not have permission to send messages in this chat session.");
                Log.Warning($"Unauthorized access attempt to chat session #{session.Id}.");
                throw new UnauthorizedAccessException("Unauthorized access.");
            }

            if (isRegenerate)
            {
                // Regenerate: mark the target assistant message as dropped and replay the last
                // user message before it.
                var droppedMsgId = request.RegenerateFromMessageId!.Value;

                // Step 1 — drop the target assistant message itself. Throws if it doesn't exist or
                // isn't an assistant-role message (defends against bogus client input).
                var droppedTarget = await Db.Set<GAIChatMessage>().FirstOrDefaultAsync(
                    m => m.Id == droppedMsgId && m.SessionId == session.Id, cancellationToken);
                if (droppedTarget is null)
                    throw new InvalidOperationException(
                        $"Message #{droppedMsgId} not found in session #{session.Id}.");
                // Only a live assistant row qualifies; a row already marked "dropped/assistant"
                // fails here too.
                if (droppedTarget.Role != "assistant")
                    throw new InvalidOperationException(
                        $"Cannot regenerate from non-assistant message #{droppedMsgId} (current role: {droppedTarget.Role}).");

                // The "dropped/" prefix keeps the row but changes its role, so queries matching
                // Role == "user" or "assistant" no longer pick it up.
                droppedTarget.Role = "dropped/assistant";

                // Step 2 — anchor the MessageId to the most recent user message before the dropped
                // target and reuse its content instead of inserting a new user row.
                var lastUserMessage = await Db.Set<GAIChatMessage>()
                    .Where(m => m.SessionId == session.Id && m.Role == "user" && m.Id < droppedMsgId)
                    .OrderByDescending(m => m.Id)
                    .Select(m => new { m.Id, m.Content })
                    .FirstOrDefaultAsync(cancellationToken);
                // Example: the session holds user #10, assistant #11, user #12 and assistant #13.
                // Regenerating from #13 replays #12, the nearest user row with a smaller Id.
                // Regenerating from #11 replays #10.
                var replayTarget = lastUserMessage ?? throw new InvalidOperationException(
                    $"No user message found before #{droppedMsgId} to anchor regeneration.");
                // No new user row is inserted; the access log later points at this existing
                // message.
                request.MessageId = replayTarget.Id;
                request.Message = replayTarget.Content ?? string.Empty;

                // Later turns that are not already dropped are dropped too, so the replayed turn
                // becomes the end of the live history.
                var laterMessages = await Db.Set<GAIChatMessage>()
                    .Where(m => m.SessionId == session.Id &&
                                m.Id > droppedMsgId &&
                                !m.Role.Contains("/"))
                    .ToListAsync(cancellationToken);

                foreach (var laterMsg in laterMessages)
                {
                    laterMsg.Role = $"dropped/{laterMsg.Role}";
                    Db.Set<GAIChatMessage>().Update(laterMsg);
                }

                Db.Set<GAIChatMessage>().Update(droppedTarget);
                // The role change is saved before the history is built, so the history load
                // already sees the target as dropped.
                await Db.SaveChangesAsync(cancellationToken);
            }
            else if (isEdit)
            {
                // Edit: overwrite the user message and drop every later message that is not
                // already dropped.
                var editedMsgId = request.EditMessageId!.Value;

                var editedMsg = await Db.Set<GAIChatMessage>().FirstOrDefaultAsync(
                    m => m.Id == editedMsgId && m.SessionId == session.Id, cancellationToken);
                if (editedMsg is null)
                    throw new InvalidOperationException(
                        $"Message #{editedMsgId} not found in session #{session.Id}.");
                // Only user messages can be edited; assistant or dropped rows are rejected.
                if (editedMsg.Role != "user")
                    throw new InvalidOperationException(
                        $"Cannot edit non-user message #{editedMsgId} (current role: {editedMsg.Role}).");

                editedMsg.Content = request.Message; // overwrite before drop/persist
                Db.Set<GAIChatMessage>().Update(editedMsg);

                // The "/" filter skips rows already dropped, so nothing becomes
                // "dropped/dropped/...". Example: editing #10 with #11 assistant, #12 user and #13
                // "dropped/assistant" marks only #11 and #12.
                var subsequentMessages = await Db.Set<GAIChatMessage>()
                    .Where(m => m.SessionId == session.Id &&
                                m.Id > editedMsgId &&
                                !m.Role.Contains("/"))
                    .ToListAsync(cancellationToken);

                foreach (var subMsg in subsequentMessages)
                {
                    // Dropped rows keep their original role after the prefix, so the original role
                    // stays readable.
                    subMsg.Role = $"dropped/{subMsg.Role}";
                    Db.Set<GAIChatMessage>().Update(subMsg);
                }

                request.MessageId = editedMsg.Id;
                // A single save commits the new content and every drop together.
                await Db.SaveChangesAsync(cancellationToken);
            }
            else if (!request.MessageId.HasValue)
            {
                // Plain user turn that didn't already exist — insert a fresh row. Regenerate and
                // edit both modes carry an existing target via RegenerateFromMessageId / EditMessageId.
                var userMessage = new GAIChatMessage
                {
                    SessionId = session.Id,
                    Role = "user",
                    Content = request.Message,
                    Timestamp = DateTime.UtcNow
                };
                // Reached only when the caller supplied no MessageId; a caller-supplied Id skips
                // the insert and is trusted as the anchor.
                Db.Set<GAIChatMessage>().Add(userMessage);
                await Db.SaveChangesAsync(cancellationToken);
                // The Id is read after SaveChangesAsync, when the database-generated key has been
                // filled in.
                request.MessageId = userMessage.Id;
            }

            // Build the full system message (document content, tool usage hint, etc.).
            var systemContent = await BuildSystemMessageAsync(aiSetting, session, request, request.Message,
                cancellationToken, false);

            // Build conversation history with sliding fidelity compression applied to old images.
            var messages = await BuildConversation(
                progressHandler, cancellationToken, session.Id, systemContent,
                request.ChatAttachmentIds?.ToArray());

            // Insert the user's UiContext as a system note.
            UiContextComposer.InsertNote(messages, request.UiContext);

            // Attach the requested Attain documents.
            await InsertAttainAttachmentsAsync(messages, request.AttainAttachmentIds);

            // Configure chat completions options.
            var chatCompletionsOptions = ConfigureChatCompletions(request, aiSetting);

            // Always emit a debug progress marker with input-size estimate before calling chat.
            estimatedInputTokens = EstimateTotalTokens(messages);
            // This debug report is sent before the model call, so the client sees the size
            // estimate even if the call fails.
            await progressHandler.ReportProgressAsync(
                "debug",
                $"Built conversation history with {messages.Count} messages. Estimated input tokens: {estimatedInputTokens}");

            // Call the chat completion API with streaming.
            var chatExecution = await CallChatStreamingAsync(
                messages,
                chatCompletionsOptions,
                request,
                progressHandler,
                cancellationToken);

            // Save assistant response with tool calls
            var assistantMessage = await SaveAssistantMessageAsync(
                session.Id, chatExecution.AssistantContent, chatExecution.ToolCalls, cancellationToken);

            // Persist the system prompt entity so chat logs can reference the exact text sent to the model.
            var systemPrompt = await GetOrCreateSystemPromptEntityAsync(
                session.Id, systemContent, cancellationToken);

            // This check runs after the reply and system prompt are already stored, so failing
            // here leaves those rows in place without an access log.
            if (!request.MessageId.HasValue || request.MessageId.Value <= 0)
            {
                Log.Warning(
                    $"Missing or invalid MessageId while logging chat access for session #{session.Id}. StreamConversationAsync callers must provide MessageId.");
                throw new InvalidOperationException(
                    "Chat completion request must contain a valid MessageId for access logging.");
            }

            // Record chat access
            var chatLog = new GAIChatAccessLog
            {
                SessionId = session.Id,
                MessageId = request.MessageId.Value,
                SystemPromptId = systemPrompt.Id,
                DeploymentName = chatExecution.DeploymentName,
                AccessedAt = DateTime.UtcNow
            };

            // The log ties together the user message, the exact system prompt and the deployment
            // that answered.
            Db.Set<GAIChatAccessLog>().Add(chatLog);
            await Db.SaveChangesAsync(cancellationToken);

            // The title is read fresh from the database. The loaded session's title is used only
            // when the query yields null.
            var sessionTitle = await Db.Set<GAIChatSession>()
                .Where(s => s.Id == session.Id)
                .Select(s => s.Title)
                .FirstOrDefaultAsync(cancellationToken);
            // The final payload carries the saved assistant message, the session Id, the anchoring
            // MessageId, the title and the token estimate.
            await progressHandler.ReportProgressAsync("done", "Response complete.",
                new
                {
                    message = assistantMessage, session.Id, request.MessageId,
                    title = sessionTitle ?? session.Title, estimatedInputTokens
                });
        }
        catch (OperationCanceledException)
        {
            // Client navigated away mid-stream — do not log as error
            throw;
        }
        catch (Exception ex)
        {
            // The estimate is whatever was computed before the failure, and 0 if the failure came
            // first.
            var errorResponse = new ChatCompletionResponse
            {
                Success = false,
                Error = ex.Message,
                EstimatedInputTokens = estimatedInputTokens
            };

            // Awaited before logging and rethrowing, so the client hears about the failure even
            // though the exception still propagates.
            await progressHandler.ReportProgressAsync("error", ex.Message, errorResponse);

            Log.Error("Failed to stream AI chat message.", ex);

            // A bare throw keeps the original stack trace for callers.
            throw;
        }
    }
}
