/*
 * Manages sharing of AI chat sessions and runs one chat turn from start to end. Sharing and
 * unsharing require the current account to be the session owner, as resolved by
 * GetRoleInSessionAsync, and they add or remove GAIChatToInd links. CompleteChatAsync drives a
 * turn: SaveUserMessageAsync creates or updates the session and stores the user message, then the
 * system message and history are built, the model is called, SaveAssistantMessageAsync stores the
 * reply and its tool calls, and an access log row links the session, message, system prompt and
 * deployment. Each entry point reads AccountContext.Current and throws UnauthorizedAccessException
 * when it is missing, and all work goes through the shared Db context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using OpenAI.Chat;
using System.ClientModel.Primitives;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Core.Tools;
using Attain.Module.AI.Converters;
using Attain.Module.AI.Converters.E2M;
using Attain.Module.AI.Converters.M2E;
using Attain.Module.AI.Storage;
using Attain.Storage;
using Azure.AI.OpenAI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Attain.Storage.Entities;

namespace Attain.Module.AI.Core.Utility;

/// <summary>
/// Implementation of Chat attain AI service
/// </summary>
public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService
{
    /// <summary>
    /// Share a chat with another individual. The individual needs to grant the recipient access to the chat session.
    /// </summary>
    /// <exception cref="UnauthorizedAccessException"></exception>
    [LogBefore("share chat session #{sessionId} with individual #{indId}")]
    public async Task ShareSessionAsync(int sessionId, int indId, int mask,
        CancellationToken cancellationToken = default)
    {
        // The current account is resolved before any database access, so an expired context fails
        // before anything is read or written.
        var acc = AccountContext.Current ??
                  throw new UnauthorizedAccessException(
                      "User not authenticated or the context expired. Please reload the page.");

        // The check compares against the account's IndividualId, not its account Id, because indId
        // names an individual.
        if (indId == acc.IndividualId)
        {
            throw new AttainException("You cannot share a chat to yourself.");
        }

        var session = await Db.Set<GAIChatSession>()
                          .FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken)
                      ?? throw new InvalidOperationException("Chat session not found.");

        var role = await GetRoleInSessionAsync(session, acc, cancellationToken);

        // Only the owner may share. Any other role, including a role held through an earlier
        // share, is logged and rejected.
        if (role != Role.Owner)
        {
            Log.Warning($"Unauthorized attempt to share chat session #{sessionId}.");
            throw new UnauthorizedAccessException("Unauthorized access.");
        }

        // The caller's integer is cast straight to Role, so a value that matches no SECRole row is
        // not rejected here.
        var maskRole = (Role)mask;

        var r = await Db.Set<SECRole>().AsNoTracking().FirstOrDefaultAsync(r => r.Mask == maskRole, cancellationToken);

        // When no SECRole has this mask, the link gets role id 8 instead of failing.
        int roleId = r?.Id ?? 8;

        // If a link for this individual and session already exists, nothing is written and its
        // stored role stays the same. Sharing again with a different mask therefore keeps the old
        // role.
        if (await Db.Set<GAIChatToInd>().FirstOrDefaultAsync(s => s.ChatId == sessionId && s.IndId == indId,
                cancellationToken) == null)
        {
            var cti = new GAIChatToInd
            {
                ChatId = sessionId,
                IndId = indId,
                RoleId = roleId
            };

            Db.Set<GAIChatToInd>().Add(cti);

            await Db.SaveChangesAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Stop sharing a chat session with an individual by removing the shared link.
    /// </summary>
    /// <exception cref="UnauthorizedAccessException"></exception>
    [LogBefore("unshare chat session link #{linkId}")]
    public async Task UnshareSessionAsync(int linkId,
        CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ??
                  throw new UnauthorizedAccessException(
                      "User not authenticated or the context expired. Please reload the page.");

        // The link is found by its own id and its session is then loaded for the ownership check,
        // so the caller does not pass a session id.
        var link = await Db.Set<GAIChatToInd>()
                       .FirstOrDefaultAsync(s => s.Id == linkId, cancellationToken)
                   ?? throw new InvalidOperationException("Chat sharing link not found.");

        var session = await Db.Set<GAIChatSession>()
                           .FirstOrDefaultAsync(s => s.Id == link.ChatId, cancellationToken)
                       ?? throw new InvalidOperationException("Chat session not found.");

        var role = await GetRoleInSessionAsync(session, acc, cancellationToken);

        // The same owner-only rule as sharing applies: a recipient cannot remove links, including
        // their own.
        if (role != Role.Owner)
        {
            Log.Warning($"Unauthorized attempt to stop sharing chat session #{session.Id}.");
            throw new UnauthorizedAccessException("Unauthorized access.");
        }

        Db.Set<GAIChatToInd>().Remove(link);

        await Db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Get available AI deployments
    /// </summary>
    [LogBefore("get AI deployments")]
    public async Task<List<DeploymentInfoModel>> GetDeploymentsAsync(CancellationToken cancellationToken = default)
    {
        // Only active deployments whose type is in the chat group are listed. They are ordered by
        // Id so the list is stable between calls.
        var deployments = await Db.Set<GAIChatDeployment>()
            .AsNoTracking()
            .Where(d => d.Active && ChatDeploymentFilter.Chat.Contains(d.Type))
            .OrderBy(d => d.Id)
            .ToListAsync(cancellationToken);

        // An empty result is logged as a warning but still returns an empty list instead of
        // throwing.
        if (deployments.Count == 0)
        {
            Log.Warning("No active AI deployments found.");
            return [];
        }

        // A null deployment name becomes an empty string, so every entry has a non-null Name.
        return deployments.Select(d => new DeploymentInfoModel { Name = d.Name ?? string.Empty }).ToList();
    }

    /// <summary>
    /// Get available AI tools
    /// </summary>
    [LogBefore("get available AI tools")]
    public List<AvailableToolModel> GetAvailableTools()
    {
        // With no account context the caller counts as a non-admin, so only tools without
        // AdminOnly are returned.
        var isAdmin = AccountContext.Current?.IsAdmin ?? false;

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

    /// <summary>
    /// Get available AI tools async
    /// </summary>
    [LogBefore("get available AI tools async")]
    public Task<List<AvailableToolModel>> GetAvailableToolsAsync(CancellationToken cancellationToken = default)
    {
        // This completes synchronously and never uses the cancellation token.
        return Task.FromResult(GetAvailableTools());
    }

    /// <summary>
    /// Saves the user-side of a chat turn: creates the session if it does not exist
    /// and persists the user message. Returns the resolved session ID.
    /// </summary>
    [LogBefore("save user message for session")]
    public async Task<int> SaveUserMessageAsync(ChatCompletionRequest request,
        CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ??
                  throw new UnauthorizedAccessException(
                      "User not authenticated or the context expired. Please reload the page.");

        // The check runs before any session is created, so an empty message leaves no new session
        // behind.
        if (string.IsNullOrWhiteSpace(request.Message))
        {
            throw new ArgumentException("Message cannot be empty.", nameof(request));
        }

        // The options JSON is built before the branch so that existing and new sessions store the
        // same value.
        var optionsJson = BuildSessionOptionsJson(request);

        GAIChatSession session;
        int sessionId;

        if (request.SessionId.HasValue)
        {
            session = await Db.Set<GAIChatSession>()
                          .FirstOrDefaultAsync(s => s.Id == request.SessionId.Value, cancellationToken)
                      ?? throw new InvalidOperationException("Chat session not found.");

            await GetRoleInSessionAsync(session, acc, cancellationToken);

            // The serialized strings are compared, and a save happens only when they differ, so
            // repeated turns with unchanged options add no write.
            if (session.Options != optionsJson)
            {
                session.Options = optionsJson;
                await Db.SaveChangesAsync(cancellationToken);
            }

            sessionId = session.Id;
        }
        else
        {
            // The account Id is preferred. If it is not positive, a proxy account whose
            // NonProxyAccount has a positive IndividualId uses that account's Id; otherwise 0. For
            // example, Id 0 on a proxy account whose underlying account has IndividualId 7 and Id
            // 42 gives 42.
            int participantId = acc.Id > 0 ? acc.Id :
                acc.IsProxy && acc.NonProxyAccount?.IndividualId > 0 ? acc.NonProxyAccount.Id :
                0;

            session = new GAIChatSession
            {
                Title = "New Chat",
                ParticipantId = participantId,
                Options = optionsJson
            };

            Db.Set<GAIChatSession>().Add(session);

            // The session is saved before the message is built because the message needs the
            // generated session Id.
            await Db.SaveChangesAsync(cancellationToken);

            sessionId = session.Id;
        }

        var userMessage = new GAIChatMessage
        {
            SessionId = sessionId,
            Role = "user",
            Content = request.Message,
            Timestamp = DateTime.UtcNow
        };

        Db.Set<GAIChatMessage>().Add(userMessage);

        await Db.SaveChangesAsync(cancellationToken);

        // The generated message id is written back onto the request, which CompleteChatAsync reads
        // for the access log.
        request.MessageId = userMessage.Id;

        return sessionId;
    }

    /// <summary>
    /// Saves the assistant-side of a chat turn: persists the assistant message along
    /// with any tool calls produced during the turn.
    /// </summary>
    [LogBefore("save assistant message for session #{sessionId}")]
    public async Task<ChatMessageModel> SaveAssistantMessageAsync(int sessionId, string content,
        List<ChatToolCallModel>? toolCalls, CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ??
                  throw new UnauthorizedAccessException(
                      "User not authenticated or the context expired. Please reload the page.");

        // The message takes the sessionId it is given; no session lookup or role check happens
        // here.
        var assistantMessage = new GAIChatMessage
        {
            SessionId = sessionId,
            Role = "assistant",
            Content = content,
            Timestamp = DateTime.UtcNow
        };

        Db.Set<GAIChatMessage>().Add(assistantMessage);

        // The message is saved first so the database assigns the Id that each tool call entity
        // needs as its MessageId.
        await Db.SaveChangesAsync(cancellationToken);

        // A null or empty list skips both the tool call inserts and the reload.
        if (toolCalls?.Count > 0)
        {
            foreach (var tc in toolCalls)
            {
                var entity = tc.ToEntity();
                entity.MessageId = assistantMessage.Id;
                Db.Set<GAIChatToolCall>().Add(entity);
            }

            await Db.SaveChangesAsync(cancellationToken);

            // The message is reloaded with ToolCalls included so that ToModel sees the stored tool
            // calls with their generated ids.
            assistantMessage = await Db.Set<GAIChatMessage>()
                .Include(m => m.ToolCalls)
                .FirstAsync(m => m.Id == assistantMessage.Id, cancellationToken);
        }

        // Db must be an AttainDbContext, or the cast throws InvalidCastException after everything
        // is already saved.
        return assistantMessage.ToModel(acc.Id, Db);
    }

    /// <summary>
    /// Constructs a system instructions string for a realtime voice session, baking in
    /// (1) the full system prompt template (deployment context + tool instructions),
    /// (2) a short recency-limited slice of the previous conversation so a resumed
    /// voice session keeps context from prior chat messages, and (3) the provided UI
    /// context (application, tenant, module, document, route + attachments). Does NOT
    /// save anything to the database.
    /// </summary>
    [LogBefore("build realtime instructions for session #{sessionId}")]
    public async Task<string> BuildRealtimeInstructionsAsync(int sessionId, UiContextModel? uiContext = null,
        CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ??
                  throw new UnauthorizedAccessException(
                      "User not authenticated or the context expired. Please reload the page.");

        var session = await Db.Set<GAIChatSession>()
                          .FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken)
                      ?? throw new InvalidOperationException("Chat session not found.");

        await GetRoleInSessionAsync(session, acc, cancellationToken);

        // The settings row with the lowest Id is used, the same choice CompleteChatAsync makes.
        var settings = await Db.Set<GAIChatSetting>().AsNoTracking()
                           .OrderBy(x => x.Id)
                           .FirstOrDefaultAsync(cancellationToken)
                       ?? throw new InvalidOperationException("Chat settings not found.");

        // A voice call has no typed user message, so a request with only the session id is passed
        // in, together with a null message.
        var tempRequest = new ChatCompletionRequest { SessionId = sessionId };

        var instructions = await BuildSystemMessageAsync(settings, session, tempRequest, null, cancellationToken, true);

        // The 20 newest non-empty messages are taken by Id and later reversed. With ids 1 to 30,
        // ids 30 down to 11 are read and then written out 11 to 30, oldest first.
        var recent = await Db.Set<GAIChatMessage>()
            .AsNoTracking()
            .Where(m => m.SessionId == sessionId && m.Content != null && m.Content != string.Empty)
            .OrderByDescending(m => m.Id)
            .Take(20)
            .ToListAsync(cancellationToken);

        if (recent.Count > 0)
        {
            var sb = new System.Text.StringBuilder();

            sb.AppendLine();
            sb.AppendLine("## Conversation so far");
            sb.AppendLine("This voice call continues an existing conversation. The most recent turns (oldest first):");

            foreach (var message in recent.Reverse<GAIChatMessage>())
            {
                // Each message is cut to 500 characters. A 620-character message becomes its first
                // 500 characters followed by an ellipsis, which keeps the instructions short.
                var text = message.Content!.Length <= 500
                    ? message.Content
                    : message.Content[..500] + "…";

                sb.AppendLine($"{message.Role}: {text}");
            }

            instructions += sb.ToString();
        }

        var uiNote = UiContextComposer.BuildNote(uiContext,
            "It describes what the user was looking at in the Attain application when this voice call started. " +
            "If a newer \"UI context update\" message appears in the conversation, that one wins; when in doubt " +
            "about what is on screen now, call the get_ui_context tool.");
        // BuildNote can return null, for example when there is no UI context, and then no UI
        // section is appended.
        if (uiNote != null)
        {
            instructions = instructions + Environment.NewLine + uiNote;
        }

        return instructions;
    }

    /// <summary>
    /// Completes an AI chat message by sending the message to the AI service and saving any tool calls made by the AI service.
    /// </summary>
    /// <exception cref="ArgumentException"></exception>
    /// <exception cref="InvalidOperationException"></exception>
    /// <exception cref="UnauthorizedAccessException"></exception>
    [LogBefore("complete AI chat")]
    public async Task<ChatCompletionResponse> CompleteChatAsync(ChatCompletionRequest request,
        CancellationToken cancellationToken = default)
    {
        // Validation runs outside the try, so an empty message throws without the error log below.
        if (string.IsNullOrWhiteSpace(request.Message))
        {
            throw new ArgumentException("Message cannot be empty.", nameof(request));
        }

        try
        {
            // Saving the user message first creates the session when needed, and the rest of the
            // turn works with the resolved id.
            var sessionId = await SaveUserMessageAsync(request, cancellationToken);

            // The session is loaded again by id because SaveUserMessageAsync returns only the id.
            var session = await Db.Set<GAIChatSession>()
                              .FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken)
                          ?? throw new InvalidOperationException("Chat session not found.");

            var settings = await Db.Set<GAIChatSetting>().AsNoTracking()
                               .OrderBy(x => x.Id)
                               .FirstOrDefaultAsync(cancellationToken)
                           ?? throw new InvalidOperationException("Chat settings not found.");

            var systemMessage =
                await BuildSystemMessageAsync(settings, session, request, request.Message, cancellationToken, false);

            // History is built after the user message is saved, so the new message is already
            // stored for the session. The chat attachment ids are passed as an array, or as null
            // when the request has none.
            var messages = await BuildConversation(null, cancellationToken, session.Id, systemMessage,
                request.ChatAttachmentIds?.ToArray());
            // The UI note and the Attain attachments are inserted into the same message list after
            // the history, so they reach the model in this call.
            UiContextComposer.InsertNote(messages, request.UiContext);

            await InsertAttainAttachmentsAsync(messages, request.AttainAttachmentIds);

            var chatCompletionOptions = ConfigureChatCompletions(request, settings);
            // The token estimate is taken over the final message list before the call and is
            // returned to the caller as EstimatedInputTokens.
            var estimatedTokens = EstimateTotalTokens(messages);

            var chatExecution = await CompleteChatWithToolsAsync(request, messages, chatCompletionOptions, cancellationToken);

            // The assistant reply and its tool calls come from the execution result, not from the
            // request.
            var assistantResponse = await SaveAssistantMessageAsync(sessionId, chatExecution.AssistantContent,
                chatExecution.ToolCalls, cancellationToken);

            var systemPrompt = await GetOrCreateSystemPromptEntityAsync(sessionId, systemMessage, cancellationToken);

            // SaveUserMessageAsync has already set MessageId on the request, so the lookup of the
            // latest user message runs only when it is still null.
            var messageId = request.MessageId ?? await GetLatestUserMessageIdAsync(sessionId, cancellationToken);

            // The access log stores the deployment that actually answered, taken from the
            // execution result.
            Db.Set<GAIChatAccessLog>()
                .Add(new GAIChatAccessLog
                {
                    SessionId = sessionId,
                    MessageId = messageId,
                    SystemPromptId = systemPrompt.Id,
                    DeploymentName = chatExecution.DeploymentName,
                    AccessedAt = DateTime.UtcNow
                });

            await Db.SaveChangesAsync(cancellationToken);

            return new ChatCompletionResponse
            {
                SessionId = sessionId,
                Message = assistantResponse,
                Success = true,
                EstimatedInputTokens = estimatedTokens
            };
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown before the general catch so that it is not logged as an
            // error.
            throw;
        }
        catch (Exception ex)
        {
            // Other failures are logged and rethrown unchanged. Rows saved earlier in the turn,
            // such as the user message, are not rolled back here.
            Log.Error("Failed to complete AI chat message.", ex);
            throw;
        }
    }
}
