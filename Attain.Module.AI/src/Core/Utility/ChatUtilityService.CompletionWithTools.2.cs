/*
 * Runs a chat turn that may call tools, and reads a stored chat session for the current account.
 * ExecuteChatAsync sends the shared message list through the balanced deployments up to ten times.
 * Each round appends the tool-call message and the tool replies to that list. If tools are still
 * wanted after the last round, it makes one more request, then may set the session title.
 * GetChatSessionAsync gives the two administrator roles the session and its raw payload directly.
 * Other accounts reach it only through their channel groups, and its payload values pass through
 * the sanitizer.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Module.AI.Configuration;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Contract.Enums;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Core.Tools;
using Attain.Module.AI.DataAccess;
using Attain.Module.AI.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using OpenAI.Chat;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

#pragma warning disable OPENAI001
namespace Attain.Module.AI.Core.Utility
{
    public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService, IAiCoreUtilityService, IServiceWithCache
    {
        /// <summary>
        /// Executes a chat completion.
        /// </summary>
        public async Task<ChatExecutionResult> ExecuteChatAsync(
            ChatCompletionRequest request,
            List<OpenAI.Chat.ChatMessage> messages,
            ChatCompletionOptions chatCompletionOptions,
            CancellationToken cancellationToken = default)
        {
            // The client and deployment start here and are replaced by whatever each balancer call
            // returns, so later requests go to the deployment that answered last.
            var (chatClient, deployment) = await GetChatClientInstanceAsync(cancellationToken);

            System.ClientModel.ClientResult<OpenAI.Chat.ChatCompletion> completion = null;

            var toolCallLogs = new List<ChatToolCallModel>();

            // Loop to handle tool calls
            int iteration = 0;
            // Caps the rounds; each round is one model request plus the execution of the tools it
            // asks for.
            int maxIterations = 10;

            while (iteration < maxIterations)
            {
                iteration++;

                ChatBalancerCompletionResult balancerResult = await AzureOpenAIChatBalancer
                    .Current.CompleteChatWithDeploymentAsync(
                        chatClient, deployment, messages, chatCompletionOptions, cancellationToken);

                completion = balancerResult.Completion;
                chatClient = balancerResult.ChatClient;
                deployment = balancerResult.Deployment;

                // A null completion, or one without tool calls, ends the loop and is taken as the
                // final answer.
                if (!(completion != null
                    && completion.Value != null
                    && completion.Value.ToolCalls != null
                    && completion.Value.ToolCalls.Any()))
                {
                    break;
                }

                // The assistant message listing the calls must come before the tool messages that
                // answer its call ids.
                messages.Add(OpenAI.Chat.ChatMessage.CreateAssistantMessage(completion.Value.ToolCalls.ToList()));

                foreach (ChatToolCall functionCall in completion.Value.ToolCalls)
                {
                    if (functionCall == null)
                    {
                        continue;
                    }

                    // Tools are matched by their Id against the requested function name, and the
                    // first match wins.
                    IChatTool matchedTool = _chatTools
                        .Where(t => t.Id == functionCall.FunctionName)
                        .FirstOrDefault();

                    string result;

                    if (matchedTool != null)
                    {
                        SetToolContext(matchedTool, request);

                        var stopwatch = Stopwatch.StartNew();

                        // Missing arguments are passed to the tool as an empty JSON object.
                        string toolArguments = functionCall.FunctionArguments?.ToString() ?? "{}";

                        result = await matchedTool.ExecuteAsync(toolArguments);

                        stopwatch.Stop();

                        toolCallLogs.Add(new ChatToolCallModel
                        {
                            Id = functionCall.Id,
                            Type = "function",
                            FunctionName = functionCall.FunctionName,
                            Arguments = toolArguments,
                            Result = result,
                            Duration = stopwatch.Elapsed
                        });
                    }
                    else
                    {
                        // An unknown tool still gets a reply, so every call id is answered, but it
                        // is not added to toolCallLogs.
                        result = $"Error: Tool '{functionCall.FunctionName}' not found.";
                    }

                    messages.Add(OpenAI.Chat.ChatMessage.CreateToolMessage(functionCall.Id, result ?? string.Empty));
                }
            }

            // Reached when the tenth round still asked for tools; the extra request uses the same
            // options, and any tool calls in its answer are not executed.
            if (completion == null
                || (completion.Value.ToolCalls != null
                    && completion.Value.ToolCalls.Any()))
            {
                ChatBalancerCompletionResult finalResult = await AzureOpenAIChatBalancer
                    .Current.CompleteChatWithDeploymentAsync(
                        chatClient, deployment, messages, chatCompletionOptions, cancellationToken);

                completion = finalResult.Completion;
                deployment = finalResult.Deployment;
            }

            // Only the text of the first content part is kept, and an empty string is used when
            // there is none.
            string assistantContent = completion?.Value?.Content?.FirstOrDefault()?.Text ?? string.Empty;

            if (request.SessionId.HasValue && request.SessionId.Value > 0)
            {
                var session = await Db.Set<GAIChatSession>()
                    .FirstOrDefaultAsync(s => s.Id == request.SessionId.Value, cancellationToken);

                // The save happens only when TryApply reports that it set a title; a session that
                // is not found is handed over as null.
                if (ChatSessionTitle.TryApply(session, request.Message))
                {
                    await Db.SaveChangesAsync(cancellationToken);
                }
            }

            return new ChatExecutionResult
            {
                AssistantContent = assistantContent,
                ToolCalls = toolCallLogs,
                DeploymentName = deployment?.Name
            };
        }

        public async Task<ChatSessionModel> GetChatSessionAsync(
            int sessionId,
            CancellationToken cancellationToken = default)
        {
            AccountContextModel account = await GetAccountAsync();

            // Both administrator roles skip the channel-group check. FirstAsync throws when the id
            // does not exist, and payload values are returned without sanitizing.
            if (account.Role == Role.Administrator || account.Role == Role.ChannelAdministrator)
            {
                GAIChatSession session = await Db.Set<GAIChatSession>()
                    .FirstAsync(s => s.Id == sessionId, cancellationToken);

                List<GAIChatToInd> payload = await Db.Set<GAIChatToInd>()
                    .Where(p => p.Session.Id == sessionId)
                    .OrderBy(p => p.Ordinal)
                    .ToListAsync(cancellationToken);

                return new ChatSessionModel
                {
                    Id = session.Id,
                    Title = session.Title,
                    Payload = payload.Select(p => new ChatSessionPayloadItemModel
                    {
                        Ordinal = p.Ordinal,
                        Value = p.Value
                    }).ToList()
                };
            }

            List<AccountChannelGroup> accountChannelGroups =
                account.AccountChannelGroups ?? new List<AccountChannelGroup>();

            // A non-administrator with no channel groups is refused before any query runs.
            if (accountChannelGroups.Count == 0)
            {
                throw new ApplicationException("Unable to authorize access to AI administration.");
            }

            var authorizedChannelGroupIds = accountChannelGroups.Select(g => g.ChannelGroupID).ToList();

            // The left join keeps a session without payload as one row with a null value, so it
            // still counts as authorized. Distinct runs in the query and collapses the repeated
            // rows that appear when the session type links to several authorized channel groups.
            var rows = await
                (from session in Db.Set<Storage.GAIChatSession>()
                 join channelGroup in Db.Set<Storage.GAIChatSessionTypeChannelGroup>()
                     on session.SessionType.Id equals channelGroup.SessionType.Id
                 join payloadItem in Db.Set<Storage.GAIChatToInd>()
                     on session.Id equals payloadItem.Session.Id into payloadItems
                 from payloadItem in payloadItems.DefaultIfEmpty()
                 where session.Id == sessionId && authorizedChannelGroupIds.Contains(channelGroup.ChannelGroupId)
                 select new GetChatSessionResult { SessionId = session.Id, Title = session.Title, PayloadOrdinal = payloadItem == null ? 0 : payloadItem.Ordinal, PayloadValue = payloadItem == null ? null : payloadItem.Value })
                .Distinct()
                .ToListAsync(cancellationToken);

            // No rows means the session is missing or none of its type's channel groups is
            // authorized; both cases give the same error.
            if (rows.Count == 0)
            {
                throw new ApplicationException("Unable to authorize access to AI administration.");

            }

            // The null-value row from the left join is dropped here, so a session without payload
            // returns an empty list.
            List<(int sessionId, int ordinal, string value)> sanitized = rows
                .Where(r => r.PayloadValue != null)
                .OrderBy(r => r.PayloadOrdinal)
                .Select(r => (r.SessionId, r.PayloadOrdinal, ChatContentSanitizer.RemovePayload(r.PayloadValue)))
                .ToList();

            // Every row carries the same session id and title, so the first row supplies them.
            var first = rows.First();

            return new ChatSessionModel
            {
                Id = first.SessionId,
                Title = first.Title,
                Payload = sanitized.Select(r => new ChatSessionPayloadItemModel
                {
                    Ordinal = r.ordinal,
                    Value = r.value
                }).ToList()
            };
        }
    }
}
