/*
 * Runs one chat turn end to end, either as a single call (CompleteChatAsync) or with progress
 * reports sent through an IProgressHandler (ContinueConversationAsync). Both paths store the user
 * message, build the system message and history, add the UI note and attachments, and call the
 * model. They then store the assistant reply with its tool calls and add an access log row that
 * links the session, user message, system prompt and deployment. The request object is shared
 * state: SessionId and MessageId are written back onto it and read by later steps. The file also
 * lists active chat deployments, lists the tools the caller may use, and builds instructions for a
 * voice call.
 */
using System.Text;
using System.Text.Json;
using System.Linq;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract;
using Attain.Contract;
using Attain.Module.AI.Core.Tools;
using Attain.Module.AI.Contract.Services;
using Attain.Contract.Services;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;
using Attain.Module.AI.Converters.E2M;
using Attain.Module.AI.Converters.M2E;
using Microsoft.EntityFrameworkCore;
using OpenAI.Chat;
using Attain.Module.Sources.Contract.Services;

namespace Attain.Module.AI.Core.Utility;

public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService
{
    [LogBefore("get AI deployments")]
    public async Task<List<DeploymentInfoModel>> GetDeploymentsAsync(CancellationToken cancellationToken = default)
    {
        // Only active deployments whose type is in the chat group are listed. They are ordered by
        // Id, so repeated calls return them in the same order.
        var deployments = await Db.Set<GAIChatDeployment>()
            .AsNoTracking()
            .Where(d => d.Active && DeploymentTypeGroups.Chat.Contains(d.Type))
            .OrderBy(d => d.Id)
            .ToListAsync(cancellationToken);

        // No matching deployment is not treated as an error: a warning is logged and an empty list
        // is returned.
        if (deployments.Count == 0)
        {
            Log.Warning("No active AI deployments found.");
            return new List<DeploymentInfoModel>();
        }

        // A null deployment name becomes an empty string, so each entry has a non-null Name.
        return deployments.Select(d => new DeploymentInfoModel
        {
            Name = d.Name ?? string.Empty
        }).ToList();
    }

    [LogBefore("get available AI tools")]
    public List<AvailableToolModel> GetAvailableTools()
    {
        // Without an account context the caller counts as a non-admin.
        var isAdmin = AccountContext.Current?.IsAdmin ?? false;

        // Admins get every tool. Other callers get only tools with AdminOnly unset.
        return _chatTools
            .Where(tool => isAdmin || !tool.AdminOnly)
            .Select(tool => new AvailableToolModel
            {
                Name = tool.Name,
                Description = tool.Description,
                Parameters = tool.GetParametersSchema()
            })
            .ToList();
    }

    [LogBefore("get available AI tools async")]
    public Task<List<AvailableToolModel>> GetAvailableToolsAsync(CancellationToken cancellationToken = default)
    {
        // This completes synchronously, and the cancellation token is never read.
        return Task.FromResult(GetAvailableTools());
    }

    /// <summary>
    /// Saves the user message for a chat session and returns the session ID
    /// </summary>
    [LogBefore("save user message for session")]
    public async Task<int> SaveUserMessageAsync(ChatCompletionRequest request, CancellationToken cancellationToken = default)
    {
        // The account is resolved first, so an expired context fails before validation or any
        // database access.
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");

        // This check runs before a session can be created, so a blank message leaves no new empty
        // session behind.
        if (string.IsNullOrWhiteSpace(request.Message))
        {
            throw new ArgumentException("Message cannot be empty.", nameof(request));
        }

        // The options JSON is built once, before the branch, so existing and new sessions store
        // the same string.
        var optionsJson = BuildSessionOptionsJson(request);
        GAIChatSession session;
        int sessionId;

        if (request.SessionId.HasValue)
        {
            session = await Db.Set<GAIChatSession>()
                .FirstOrDefaultAsync(s => s.Id == request.SessionId.Value, cancellationToken)
                ?? throw new InvalidOperationException("Chat session not found.");
            // The role check below reads session.Role after this call runs. The call's return
            // value is not used.
            await GetRoleInSessionAsync(session, acc, cancellationToken);

            // Only Procurer and Super may post. This check applies only to existing sessions; the
            // else branch creates a session without a role check.
            if (session.Role != Role.Procurer && session.Role != Role.Super)
            {
                Log.Warning($"Unauthorized access attempt to chat session #{session.Id}.");
                throw new UnauthorizedAccessException("Unauthorized access.");
            }

            // The serialized strings are compared, and a save happens only when they differ, so
            // unchanged options cause no extra write.
            if (session.Options != optionsJson)
            {
                session.Options = optionsJson;
                await Db.SaveChangesAsync(cancellationToken);
            }

            sessionId = session.Id;
        }
        else
        {
            // A positive account Id is used as it is, so Id 15 gives 15. A non-proxy account with
            // Id 0 gives 0.
            var participantId = acc.Id > 0 ? acc.Id : (acc.IsProxy && acc.NonProxyAccount?.IndividualId > 0 ? acc.NonProxyAccount.Id : 0);
            
            session = new GAIChatSession
            {
                Title = "New Chat",
                ParticipantId = participantId,
                Options = optionsJson
            };
            Db.Set<GAIChatSession>().Add(session);
            // The session is saved here so the database assigns the Id that the message below
            // needs.
            await Db.SaveChangesAsync(cancellationToken);
            sessionId = session.Id;
        }

        var message = new GAIChatMessage
        {
            SessionId = sessionId,
            Role = "user",
            Content = request.Message,
            Timestamp = DateTime.UtcNow
        };

        Db.Set<GAIChatMessage>().Add(message);
        await Db.SaveChangesAsync(cancellationToken);

        // The generated id is written back onto the request, and CompleteChatAsync reads it for
        // the access log.
        request.MessageId = message.Id;
        return sessionId;
    }

    /// <summary>
    /// Saves the assistant message for a chat session and returns the saved message model
    /// </summary>
    [LogBefore("save assistant message for session #{sessionId}")]
    public async Task<ChatMessageModel> SaveAssistantMessageAsync(
        int sessionId, 
        string content, 
        List<ChatToolCallModel>? toolCalls, 
        CancellationToken cancellationToken = default)
    {
        // The account is needed only for its Id, which is passed to ToModel at the end.
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        // The sessionId is used as given. No session lookup or role check happens in this method.
        var message = new GAIChatMessage
        {
            SessionId = sessionId,
            Role = "assistant",
            Content = content,
            Timestamp = DateTime.UtcNow
        };

        Db.Set<GAIChatMessage>().Add(message);
        // The message is saved first so that its Id exists before each tool call takes it as
        // MessageId.
        await Db.SaveChangesAsync(cancellationToken);

        // A null or empty list skips both the tool call inserts and the reload.
        if (toolCalls?.Count > 0)
        {
            foreach (var tcModel in toolCalls)
            {
                var entity = tcModel.ToEntity();
                entity.MessageId = message.Id;
                Db.Set<GAIChatToolCall>().Add(entity);
            }

            await Db.SaveChangesAsync(cancellationToken);

            // The message is reloaded with ToolCalls included, so ToModel sees the stored tool
            // calls with their generated ids.
            message = await Db.Set<GAIChatMessage>()
                .Include(m => m.ToolCalls)
                .FirstAsync(m => m.Id == message.Id, cancellationToken);
        }

        return message.ToModel(acc.Id, Db);
    }

    /// <summary>
    /// Builds the assistant instructions for a realtime (voice) call against an existing session:
    /// the session's system prompt, the most recent turns of the conversation so the assistant
    /// is aware of what was already said, and a note on the user's UI context.
    /// </summary>
    [LogBefore("build realtime instructions for session #{sessionId}")]
    public async Task<string> BuildRealtimeInstructionsAsync(int sessionId, UiContextModel? uiContext = null, CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var session = await Db.Set<GAIChatSession>()
            .FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken)
            ?? throw new InvalidOperationException("Chat session not found.");
        await GetRoleInSessionAsync(session, acc, cancellationToken);

        // The same Procurer-or-Super rule as for posting messages applies to starting a voice
        // call.
        if (session.Role != Role.Procurer && session.Role != Role.Super)
        {
            Log.Warning($"Unauthorized access attempt to chat session #{session.Id}.");
            throw new UnauthorizedAccessException("Unauthorized access.");
        }

        // The settings row with the lowest Id is used, the same choice both chat paths make.
        var settings = await Db.Set<GAIChatSetting>()
            .AsNoTracking()
            .OrderBy(x => x.Id)
            .FirstOrDefaultAsync(cancellationToken)
            ?? throw new InvalidOperationException("Chat settings not found.");

        // A voice call has no typed message, so a request carrying only the session id is passed,
        // with a null message. Unlike the chat paths, which pass persistCompaction: false, this
        // call passes true.
        var initialRequest = new ChatCompletionRequest { SessionId = sessionId };
        var instructions = await BuildSystemMessageAsync(settings, session, initialRequest, null, cancellationToken, persistCompaction: true);

        // The 20 newest non-empty messages are read by descending Id. With ids 5 to 40, ids 40
        // down to 21 are read.
        var recentMessages = await Db.Set<GAIChatMessage>()
            .AsNoTracking()
            .Where(m => m.SessionId == sessionId && m.Content != null && m.Content != string.Empty)
            .OrderByDescending(m => m.Id)
            .Take(20)
            .ToListAsync(cancellationToken);

        if (recentMessages.Count > 0)
        {
            var recentContent = new StringBuilder();
            recentContent.AppendLine();
            recentContent.AppendLine("## Conversation so far");
            recentContent.AppendLine("This voice call continues an existing conversation. The most recent turns (oldest first):");
            // Reversing gives oldest first, so ids 40 down to 21 are written out 21 to 40.
            foreach (var message in recentMessages.AsEnumerable().Reverse())
            {
                // Each message is cut to 500 characters. An 800-character message becomes its
                // first 500 characters followed by an ellipsis.
                var content = message.Content!.Length <= 500
                    ? message.Content
                    : message.Content[..500] + "…";
                recentContent.AppendLine($"{message.Role}: {content}");
            }

            instructions += recentContent.ToString();
        }

        // When BuildNote returns null, nothing is appended and the instructions end with the
        // conversation section.
        var uiContextNote = UiContextComposer.BuildNote(uiContext, "It describes what the user was looking at in the Attain application when this voice call started. If a newer \"UI context update\" message appears in the conversation, that one wins; when in doubt about what is on screen now, call the get_ui_context tool.");
        if (uiContextNote != null)
        {
            instructions += Environment.NewLine + uiContextNote;
        }

        return instructions;
    }

    /// <summary>
    /// Sends a chat completion request to OpenAI without any progress or streaming.
    /// </summary>
    [LogBefore("complete AI chat")]
    public async Task<ChatCompletionResponse> CompleteChatAsync(
        ChatCompletionRequest request,
        CancellationToken cancellationToken = default)
    {
        // Validation sits outside the try, so a blank message throws without the error log below.
        if (string.IsNullOrWhiteSpace(request.Message))
        {
            throw new ArgumentException("Message cannot be empty.", nameof(request));
        }

        try
        {
            // This creates the session when needed, stores the user message and sets
            // request.MessageId.
            var sessionId = await SaveUserMessageAsync(request, cancellationToken);

            // The session is loaded again by id because SaveUserMessageAsync returns only the id.
            var session = await Db.Set<GAIChatSession>()
                .FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken)
                ?? throw new InvalidOperationException("Chat session not found.");

            var settings = await Db.Set<GAIChatSetting>()
                .AsNoTracking()
                .OrderBy(x => x.Id)
                .FirstOrDefaultAsync(cancellationToken)
                ?? throw new InvalidOperationException("Chat settings not found.");

            // The system message is built after the user message is stored, and the typed message
            // is passed to it.
            var systemMessage = await BuildSystemMessageAsync(settings, session, request, request.Message, cancellationToken, persistCompaction: false);

            // No progress handler is passed on this path. Chat attachment ids are passed as an
            // array, or as null when the request has none.
            var messages = await BuildConversationHistoryWithSlidingFidelityAsync(
                session.Id, systemMessage, null,
                cancellationToken,
                request.ChatAttachmentIds?.ToArray());
            // The UI note and the Attain attachments go into the finished history list, so they
            // reach the model in this call.
            UiContextComposer.InsertNote(messages, request.UiContext);
            await InsertAttainAttachmentsAsync(messages, request.AttainAttachmentIds);

            var options = ConfigureChatCompletions(request, settings);
            // The estimate covers the final message list before the call and is returned as
            // EstimatedInputTokens.
            var estimatedTokens = EstimateTotalTokens(messages);

            // The execution result supplies the assistant content, the tool calls and the name of
            // the deployment that answered.
            var chatExecution = await CallChatAsync(messages, options, request, cancellationToken);

            var assistantMessage = await SaveAssistantMessageAsync(
                sessionId,
                chatExecution.AssistantContent,
                chatExecution.ToolCalls,
                cancellationToken);

            var systemPrompt = await GetOrCreateSystemPromptEntityAsync(sessionId, systemMessage, cancellationToken);
            // SaveUserMessageAsync has already set MessageId, so the latest-message lookup runs
            // only when it is still null.
            var userMessageId = request.MessageId ?? await GetLatestUserMessageIdAsync(sessionId, cancellationToken);

            Db.Set<GAIChatAccessLog>().Add(new GAIChatAccessLog
            {
                SessionId = sessionId,
                MessageId = userMessageId,
                SystemPromptId = systemPrompt.Id,
                DeploymentName = chatExecution.DeploymentName,
                AccessedAt = DateTime.UtcNow
            });
            await Db.SaveChangesAsync(cancellationToken);

            return new ChatCompletionResponse
            {
                SessionId = sessionId,
                Message = assistantMessage,
                Success = true,
                EstimatedInputTokens = estimatedTokens
            };
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown before the general catch, so it is not logged as an error.
            throw;
        }
        catch (Exception ex)
        {
            // Other failures are logged and rethrown unchanged. Rows saved earlier in the turn,
            // such as the user message, stay in place.
            Log.Error("Failed to complete AI chat message.", ex);
            throw;
        }
    }

    /// <summary>
    /// Sends a chat completion request to OpenAI using streaming through an IProgressHandler.
    /// </summary>
    [LogBefore("continue conversation for session")]
    public async Task ContinueConversationAsync(
        ChatCompletionRequest request,
        IProgressHandler progressHandler,
        CancellationToken cancellationToken = default)
    {
        // Validation sits before the try, so a blank message produces no error progress report.
        if (string.IsNullOrWhiteSpace(request.Message))
        {
            throw new ArgumentException("Message cannot be empty.", nameof(request));
        }

        // This is declared outside the try so the error response can carry the estimate; it stays
        // 0 when the failure happens before estimation.
        int estimatedTokens = 0;

        try
        {
            var settings = await Db.Set<GAIChatSetting>()
                .AsNoTracking()
                .OrderBy(x => x.Id)
                .FirstOrDefaultAsync(cancellationToken)
                ?? throw new InvalidOperationException("Chat settings not found.");

            // This may create a new session and write its id back into request.SessionId.
            var session = await GetOrCreateChatSessionAsync(request, progressHandler, cancellationToken);
            
            // Role Check
            if (session.Role != Role.Procurer && session.Role != Role.Super)
            {
                // The error is reported before throwing. The catch below then reports a second
                // error with "Unauthorized access." and logs it.
                await progressHandler.ReportProgressAsync("error", "You do not have permission to send messages in this chat session.");
                Log.Warning($"Unauthorized access attempt to chat session #{session.Id}.");
                throw new UnauthorizedAccessException("Unauthorized access.");
            }

            // When the caller already supplies a MessageId, no user message is stored here, and
            // that id is used for the access log.
            if (!request.MessageId.HasValue)
            {
                var message = new GAIChatMessage
                {
                    SessionId = session.Id,
                    Role = "user",
                    Content = request.Message,
                    Timestamp = DateTime.UtcNow
                };

                Db.Set<GAIChatMessage>().Add(message);
                await Db.SaveChangesAsync(cancellationToken);
                request.MessageId = message.Id;
            }

            var systemMessage = await BuildSystemMessageAsync(settings, session, request, request.Message, cancellationToken, persistCompaction: false);

            var messages = await BuildConversationHistoryWithSlidingFidelityAsync(
                session.Id, systemMessage, progressHandler,
                cancellationToken,
                request.ChatAttachmentIds?.ToArray());
            UiContextComposer.InsertNote(messages, request.UiContext);
            await InsertAttainAttachmentsAsync(messages, request.AttainAttachmentIds);

            var options = ConfigureChatCompletions(request, settings);

            // Estimate input tokens
            estimatedTokens = EstimateTotalTokens(messages);
            // The debug report gives the message count and the token estimate before the model
            // call.
            await progressHandler.ReportProgressAsync("debug", $"Built conversation history with {messages.Count} messages. Estimated input tokens: {estimatedTokens}");

            var chatExecution = await CallChatAsync(messages, options, request, cancellationToken);

            var assistantMessage = await SaveAssistantMessageAsync(session.Id, chatExecution.AssistantContent, chatExecution.ToolCalls, cancellationToken);

            var systemPrompt = await GetOrCreateSystemPromptEntityAsync(session.Id, systemMessage, cancellationToken);
            
            // A caller-supplied id of zero or less fails here, after the assistant message and
            // system prompt have already been stored.
            if (!request.MessageId.HasValue || request.MessageId.Value <= 0)
            {
                Log.Warning($"Missing or invalid MessageId while logging chat access for session #{session.Id}. ContinueConversationAsync callers must provide MessageId.");
                throw new InvalidOperationException("Chat completion request must contain a valid MessageId for access logging.");
            }

            Db.Set<GAIChatAccessLog>().Add(new GAIChatAccessLog
            {
                SessionId = session.Id,
                MessageId = request.MessageId.Value,
                SystemPromptId = systemPrompt.Id,
                DeploymentName = chatExecution.DeploymentName,
                AccessedAt = DateTime.UtcNow
            });
            await Db.SaveChangesAsync(cancellationToken);

            // The title is read fresh from the database. The session's loaded title is used only
            // when this query returns null.
            var updatedTitle = await Db.Set<GAIChatSession>()
                .Where(s => s.Id == session.Id)
                .Select(s => s.Title)
                .FirstOrDefaultAsync(cancellationToken);

            var response = new ChatCompletionResponse
            {
                SessionId = session.Id,
                Title = updatedTitle ?? session.Title,
                Message = assistantMessage,
                Success = true,
                EstimatedInputTokens = estimatedTokens,
                UserMessageId = request.MessageId
            };

            // The final response is delivered only through the handler, because the method itself
            // returns no value.
            await progressHandler.ReportProgressAsync("response", "Response complete.", response);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // The error response carries only the message and the estimate; it has no session id
            // or assistant message.
            var errorResponse = new ChatCompletionResponse
            {
                Success = false,
                Error = ex.Message,
                EstimatedInputTokens = estimatedTokens
            };

            // The error is reported to the handler before it is logged, then rethrown.
            await progressHandler.ReportProgressAsync("error", ex.Message, errorResponse);
            Log.Error("Failed to complete AI chat streaming message.", ex);
            throw;
        }
    }

    /// <summary>
    /// Text parts are counted by the worker service, each image part adds 500, and parts with
    /// neither add nothing. The total is raised by 10%: 1000 text tokens plus one image gives 1500
    /// × 1.1 = 1650.
    /// </summary>
    private int EstimateTotalTokens(List<ChatMessage> messages)
    {
        int estimatedTokens = 0;
        foreach (var msg in messages)
        {
            if (msg.Content != null)
            {
                foreach (var part in msg.Content)
                {
                    if (part.Text != null)
                    {
                        estimatedTokens += _workerAIService.EstimateTokens(part.Text, null);
                    }
                    else if (part.ImageBytes != null)
                    {
                        estimatedTokens += 500; // Rough estimate for an image
                    }
                }
            }
        }
        // The cast truncates, so a raw total of 91 gives 100.1, which becomes 100.
        return (int)(estimatedTokens * 1.1);
    }

    /// <summary>
    /// Returns a session whose Role is ready for the caller's check. An existing session gets its
    /// role from GetRoleInSessionAsync, and a new one is given Procurer directly.
    /// </summary>
    private async Task<GAIChatSession> GetOrCreateChatSessionAsync(
        ChatCompletionRequest request,
        IProgressHandler progressHandler,
        CancellationToken cancellationToken)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var optionsJson = BuildSessionOptionsJson(request);
        GAIChatSession session;

        if (request.SessionId.HasValue)
        {
            session = await Db.Set<GAIChatSession>()
                .FirstOrDefaultAsync(s => s.Id == request.SessionId.Value, cancellationToken)
                ?? throw new InvalidOperationException("Chat session not found.");
            await GetRoleInSessionAsync(session, acc, cancellationToken);

            // Reuse of the session is reported before any options update.
            await progressHandler.ReportProgressAsync("info", $"Using existing session {session.Id}.");

            if (session.Options != optionsJson)
            {
                session.Options = optionsJson;
                await Db.SaveChangesAsync(cancellationToken);
            }
        }
        else
        {
            var participantId = acc.Id > 0 ? acc.Id : (acc.IsProxy && acc.NonProxyAccount?.IndividualId > 0 ? acc.NonProxyAccount.Id : 0);
            
            session = new GAIChatSession
            {
                Title = "New Chat",
                ParticipantId = participantId,
                Options = optionsJson
            };
            Db.Set<GAIChatSession>().Add(session);
            await Db.SaveChangesAsync(cancellationToken);
            // The creator of a new session is given Procurer, so the caller's Procurer-or-Super
            // check passes. The role is set after the save.
            session.Role = Role.Procurer;

            // The new id is written back onto the request so later steps in the turn work with the
            // created session.
            request.SessionId = session.Id;
            await progressHandler.ReportProgressAsync("info", $"Created new session {session.Id}.");
        }

        return session;
    }
}
