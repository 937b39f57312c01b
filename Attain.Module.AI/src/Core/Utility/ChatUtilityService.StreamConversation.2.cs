/*
 * Runs one chat turn end to end. It checks the request, loads the lowest-Id chat settings row,
 * resolves the session and checks the caller's role, then prepares the user message by
 * regenerating, editing or saving a new one. Next it builds the system prompt and history, adds UI
 * context and attachments, streams the completion and saves the reply. Finally it writes an access
 * log linking session, user message, system prompt and deployment, then reports "done". The
 * request is changed along the way: MessageId, and on regeneration Message, are set before later
 * steps read them.
 */
using Attain.Contract.Enums;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Contract.Options;
using Attain.Module.AI.Storage;
using Microsoft.EntityFrameworkCore;
using OpenAI.Audio;
using OpenAI.Chat;

namespace Attain.Module.AI.Core.Utility;

public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService
{
    public async Task StreamConversationAsync(
        AIChatCompletionRequest request,
        IProgressHandler progressHandler,
        CancellationToken cancellationToken = default)
    {
        // On regeneration Message may be blank because it is replaced by the anchor message's text
        // below. For example, RegenerateFromMessageId=42 with Message="" passes, while
        // EditMessageId=7 with Message=" " throws.
        var hasRegenerateId = request.RegenerateFromMessageId is not null;
        var hasEditId = request.EditMessageId is not null;
        if (hasRegenerateId && hasEditId)
        {
            throw new ArgumentException($"{nameof(request.RegenerateFromMessageId)} and {nameof(request.EditMessageId)} are mutually exclusive.", nameof(request));
        }
        if (!hasRegenerateId && string.IsNullOrWhiteSpace(request.Message))
        {
            throw new ArgumentException($"{nameof(request.Message)} cannot be empty.", nameof(request));
        }

        // Declared outside the try so the catch can report it. It stays 0 if the failure happens
        // before the history is built.
        var estimatedInputTokens = 0;

        try
        {
            // Ordering by Id makes the choice fixed when several settings rows exist. The row is
            // only read, so it is not tracked.
            var chatSettings = await this.Db.Set<GAIChatSetting>()
                .AsNoTracking()
                .OrderBy(x => x.Id)
                .FirstOrDefaultAsync(cancellationToken);
            if (chatSettings == null)
            {
                throw new InvalidOperationException("Chat settings not found.");
            }

            var session = await this.GetOrCreateChatSessionAsync(request, progressHandler, cancellationToken);
            // A caller who is neither Owner nor Executive gets this error report, and then a
            // second "error" report from the catch below, carrying the exception message.
            if (session.Role is not Role.Owner and not Role.Executive)
            {
                await progressHandler.ReportProgressAsync("error", "You do not have permission to send messages in this chat session.");
                this.Log.Warning($"Unauthorized access attempt to chat session #{session.Id}.");
                throw new UnauthorizedAccessException("Unauthorized access.");
            }

            // Regeneration marks the assistant response being replaced as dropped so the rebuilt
            // history ends on the anchor user message. The anchor user message is the last user
            // message before the dropped response; request.Message is overwritten with its content
            // before BuildSystemMessageAsync.
            if (hasRegenerateId)
            {
                var droppedMsgId = request.RegenerateFromMessageId!.Value;
                // The lookup is limited to this session, so an Id from another session counts as
                // not found.
                var droppedMessage = await this.Db.Set<GAIChatMessage>()
                    .FirstOrDefaultAsync(m => m.Id == droppedMsgId
                                             && m.SessionId == session.Id, cancellationToken)
                    ?? throw new InvalidOperationException(
                        $"Message #{droppedMsgId} not found in session #{session.Id}.");
                if (droppedMessage.Role != "assistant")
                {
                    throw new InvalidOperationException(
                        $"Cannot regenerate from non-assistant message #{droppedMsgId} (current role: {droppedMessage.Role}).");
                }

                // The prefixed role no longer equals "assistant". It also contains "/", which the
                // edit path's tail query excludes.
                droppedMessage.Role = "dropped/assistant";
                // The anchor is the user message with the highest Id below the dropped one. With
                // user 10, assistant 11, user 12 and assistant 13, regenerating 13 anchors on 12.
                // Messages already renamed to "dropped/user" are skipped.
                var anchorUser = await this.Db.Set<GAIChatMessage>()
                    .Where(m => m.SessionId == session.Id
                             && m.Role == "user"
                             && m.Id < droppedMsgId)
                    .OrderByDescending(m => m.Id)
                    .Select(m => new { m.Id, m.Content })
                    .FirstOrDefaultAsync(cancellationToken)
                    ?? throw new InvalidOperationException(
                        $"No user message found before #{droppedMsgId} to anchor regeneration.");
                // Because MessageId is now set, no new user message is saved, and the access log
                // points at the anchor.
                request.MessageId = anchorUser.Id;
                request.Message = anchorUser.Content ?? string.Empty;

                // Saved before the history is built from session.Id below.
                this.Db.Set<GAIChatMessage>().Update(droppedMessage);
                await this.Db.SaveChangesAsync(cancellationToken);
            }

            // Edit replaces the content of the edited user message and marks every later
            // message as dropped.
            else if (hasEditId)
            {
                var editedMsgId = request.EditMessageId!.Value;
                var editedMessage = await this.Db.Set<GAIChatMessage>()
                    .FirstOrDefaultAsync(m => m.Id == editedMsgId
                                             && m.SessionId == session.Id, cancellationToken)
                    ?? throw new InvalidOperationException(
                        $"Message #{editedMsgId} not found in session #{session.Id}.");
                if (editedMessage.Role != "user")
                {
                    throw new InvalidOperationException(
                        $"Cannot edit non-user message #{editedMsgId} (current role: {editedMessage.Role}).");
                }

                // The text is changed in place and the Id is kept, so every later message still
                // has a greater Id for the tail query.
                editedMessage.Content = request.Message;
                this.Db.Set<GAIChatMessage>().Update(editedMessage);

                // Messages whose role already contains "/" are left alone so the prefix is never
                // doubled. Editing message 10 turns 11 "assistant" and 12 "user" into
                // "dropped/assistant" and "dropped/user".
                var existingTail = await this.Db.Set<GAIChatMessage>()
                    .Where(m => m.SessionId == session.Id
                             && m.Id > editedMsgId
                             && !m.Role.Contains("/"))
                    .ToListAsync(cancellationToken);
                foreach (var msg in existingTail)
                {
                    msg.Role = "dropped/" + msg.Role;
                    this.Db.Set<GAIChatMessage>().Update(msg);
                }

                request.MessageId = editedMessage.Id;
                // One save commits the edited text and all the drops together.
                await this.Db.SaveChangesAsync(cancellationToken);
            }

            // Normal path: save the user's new message when MessageId hasn't been pre-assigned.
            // Callers that pre-create the user message can set MessageId to skip this step.
            else if (request.MessageId is null)
            {
                var userMessage = new GAIChatMessage
                {
                    SessionId = session.Id,
                    Role = "user",
                    Content = request.Message,
                    Timestamp = DateTime.UtcNow,
                };
                this.Db.Set<GAIChatMessage>().Add(userMessage);
                await this.Db.SaveChangesAsync(cancellationToken);
                // The Id is assigned by the database during SaveChangesAsync, so it is read only
                // after the save.
                request.MessageId = userMessage.Id;
            }

            // By this point request.Message holds the new, edited or anchor text, whichever path
            // ran.
            var systemMessage = await this.BuildSystemMessageAsync(chatSettings, session, request, request.Message, cancellationToken);

            var systemPromptText = systemMessage;
            var conversationMessages = await this.BuildConversationHistoryWithSlidingFidelityAsync(
                session.Id,
                systemPromptText,
                progressHandler,
                cancellationToken,
                request.ChatAttachmentIds?.ToArray());
            // The UI note and attachments are inserted after the history is built and before the
            // token estimate, so the estimate counts them.
            UiContextComposer.InsertNote(conversationMessages, request.UiContext);
            await this.InsertAttainAttachmentsAsync(conversationMessages, request.AttainAttachmentIds);
            var options = this.ConfigureChatCompletions(request, chatSettings);

            estimatedInputTokens = this.EstimateTotalTokens(conversationMessages);

            await progressHandler.ReportProgressAsync("debug", $"Built conversation history with {conversationMessages.Count} messages. Estimated input tokens: {estimatedInputTokens}");

            // The result supplies the reply text, tool calls and the deployment name used later in
            // the access log.
            var chatResult = await this.CallChatStreamingAsync(conversationMessages, options, request, progressHandler, cancellationToken);

            var assistantMessage = await this.SaveAssistantMessageAsync(
                session.Id, chatResult.AssistantContent, chatResult.ToolCalls, cancellationToken);

            var systemPromptEntity = await this.GetOrCreateSystemPromptEntityAsync(session.Id, systemPromptText, cancellationToken);
            // MessageId must be positive. A value set by the caller skips the save above, so a
            // value of zero or less is caught only here, after the assistant reply has been saved.
            if (request.MessageId is null or <= 0)
            {
                this.Log.Warning($"Missing or invalid MessageId while logging chat access for session #{session.Id}. StreamConversationAsync callers must provide MessageId.");
                throw new InvalidOperationException("Chat completion request must contain a valid MessageId for access logging.");
            }

            this.Db.Set<GAIChatAccessLog>().Add(new GAIChatAccessLog
            {
                SessionId = session.Id,
                MessageId = request.MessageId.Value,
                SystemPromptId = systemPromptEntity.Id,
                DeploymentName = chatResult.DeploymentName,
                AccessedAt = DateTime.UtcNow
            });
            await this.Db.SaveChangesAsync(cancellationToken);

            // The title is re-read from the database instead of reusing the session loaded at the
            // start. A null result falls back to that session's title.
            var finalSessionTitle = await this.Db.Set<GAIChatSession>()
                .Where(s => s.Id == session.Id)
                .Select(s => s.Title)
                .FirstOrDefaultAsync(cancellationToken);

            await progressHandler.ReportProgressAsync(
                "done",
                "Response complete.",
                new
                {
                    message = assistantMessage,
                    sessionId = session.Id,
                    userMessageId = request.MessageId,
                    sessionTitle = finalSessionTitle ?? session.Title,
                    estimatedInputTokens
                });
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown without an error report or a log entry.
            throw;
        }
        catch (Exception ex)
        {
            // The failure is reported to the client with whatever token estimate was reached, then
            // logged and rethrown.
            await progressHandler.ReportProgressAsync(
                "error",
                ex.Message,
                new ChatCompletionResponse
                {
                    Success = false,
                    Error = ex.Message,
                    EstimatedInputTokens = estimatedInputTokens
                });

            this.Log.Error("Failed to stream AI chat message.", ex);
            throw;
        }
    }
}
