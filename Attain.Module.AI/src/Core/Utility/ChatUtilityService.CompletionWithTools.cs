/*
 * Answers one chat turn by calling balanced model deployments in a loop for as long as the model
 * asks for tools. Each round appends the assistant's tool-call message and one tool reply per call
 * to the shared message list, so the next request carries the whole exchange. The client and
 * deployment returned by each balancer call are reused for the next request. After at most ten
 * rounds, a last request is made if tools are still wanted. The method then returns the answer
 * text, timed tool records and deployment name, and may title the session.
 */
using Attain.Module.AI.Configuration;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Core.Tools;
using Attain.Module.AI.Storage;
using Microsoft.EntityFrameworkCore;
using OpenAI.Chat;
using System.ClientModel;
using System.Diagnostics;

namespace Attain.Module.AI.Core.Utility
{
    public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService
    {
        /// <summary>
        /// The caller's messages list is changed in place: after this returns, it holds every
        /// assistant tool-call message and tool reply added here.
        /// </summary>
        private async Task<ChatExecutionResult> CompleteChatWithToolsAsync(
            ChatCompletionRequest request,
            List<ChatMessage> messages,
            ChatCompletionOptions chatCompletionOptions,
            CancellationToken cancellationToken)
        {
            var (chatClient, initialDeployment) = await GetChatClientInstanceAsync(cancellationToken);
            // The loop always runs at least once, since its limit is 10, so this is assigned
            // before it is read.
            ClientResult<OpenAI.Chat.ChatCompletion> completion = null!;
            var toolCalls = new List<ChatToolCallModel>();

            const int maxToolIterations = 10;
            var toolIters = 0;

            // A non-null result from Apply means the options were changed for the first request
            // only. The flag makes the loop release that change after the first response, so later
            // requests are not forced.
            var forceFinalTextPass = ForcedToolChoice.Apply(chatCompletionOptions, request.Message) is not null;

            while (toolIters < maxToolIterations)
            {
                var response = await AzureOpenAIChatBalancer.Current.CompleteChatWithDeploymentAsync(
                    chatClient,
                    initialDeployment,
                    messages,
                    chatCompletionOptions,
                    cancellationToken);

                completion = response.Completion;
                chatClient = response.ChatClient;
                initialDeployment = response.Deployment;

                if (forceFinalTextPass)
                {
                    ForcedToolChoice.Release(chatCompletionOptions);
                    forceFinalTextPass = false;
                }

                // A response without tool calls is taken as the final text answer and ends the
                // loop.
                if (completion?.Value?.ToolCalls is null || !completion.Value.ToolCalls.Any())
                    break;

                // The assistant message listing the calls must come before the tool messages that
                // answer its call ids.
                messages.Add(ChatMessage.CreateAssistantMessage(completion.Value.ToolCalls.ToList()));

                foreach (var functionCall in completion.Value.ToolCalls)
                {
                    if (functionCall is null)
                        continue;

                    string? toolResult;
                    var matchingTool = _chatTools.FirstOrDefault(t => t.Name == functionCall.FunctionName);
                    if (matchingTool is not null)
                    {
                        SetToolContext(matchingTool, request);

                        var toolStopwatch = Stopwatch.StartNew();
                        var arguments = functionCall.FunctionArguments?.ToString() ?? "{}";

                        toolResult = await matchingTool.ExecuteAsync(arguments);

                        toolStopwatch.Stop();

                        toolCalls.Add(new ChatToolCallModel
                        {
                            Id = functionCall.Id,
                            Type = "function",
                            FunctionName = functionCall.FunctionName,
                            Arguments = arguments,
                            Result = toolResult,
                            Duration = toolStopwatch.Elapsed,
                        });
                    }
                    else
                    {
                        // An unknown tool still gets a reply, so every call id is answered. It is
                        // not added to the recorded toolCalls.
                        toolResult = $"Error: Tool '{functionCall.FunctionName}' not found.";
                    }

                    messages.Add(ChatMessage.CreateToolMessage(functionCall.Id, toolResult ?? string.Empty));
                }

                toolIters++;
            }

            // This is reached when the tenth round still asked for tools. For example, after ten
            // rounds of tool calls, an eleventh request is sent with tool use turned off.
            if (completion is null || (completion.Value.ToolCalls is not null && completion.Value.ToolCalls.Any()))
            {
                var previousToolChoice = chatCompletionOptions.ToolChoice;
                chatCompletionOptions.ToolChoice = ChatToolChoice.CreateNoneChoice();
                ChatBalancerCompletionResult finalResponse;
                try
                {
                    finalResponse = await AzureOpenAIChatBalancer.Current.CompleteChatWithDeploymentAsync(
                        chatClient,
                        initialDeployment,
                        messages,
                        chatCompletionOptions,
                        cancellationToken);
                }
                finally
                {
                    chatCompletionOptions.ToolChoice = previousToolChoice;
                }

                completion = finalResponse.Completion;
                initialDeployment = finalResponse.Deployment;
            }

            // Only the text of the first content part is kept; a missing part gives an empty
            // string.
            var assistantContent = completion?.Value?.Content?.FirstOrDefault()?.Text ?? string.Empty;

            if (request.SessionId is > 0)
            {
                var session = await Db.Set<GAIChatSession>().FirstOrDefaultAsync(s => s.Id == request.SessionId!.Value, cancellationToken);
                // Changes are saved only when TryApply reports that it set a title. A session that
                // is not found is passed as null.
                if (ChatSessionTitle.TryApply(session, request.Message))
                {
                    await Db.SaveChangesAsync(cancellationToken);
                }
            }

            return new ChatExecutionResult
            {
                AssistantContent = assistantContent,
                ToolCalls = toolCalls,
                DeploymentName = initialDeployment?.Name,
            };
        }
    }
}
