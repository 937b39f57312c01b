/*
 * Builds the model prompt for a chat session and then drives the model-and-tool conversation loop
 * for that session. BuildConversationHistoryAsync loads the session's stored messages and walks
 * them from newest to oldest, keeping as many as fit the token budget after the system message. It
 * returns them in chronological order between the system message and a trailing attachment catalog
 * reference, and reports progress with a heartbeat every five seconds while it works.
 * ExecuteChatCompletionAsync sends the messages to a chat client and stores the session update and
 * the assistant message. It runs any requested tool calls and appends their calls and results to
 * the same message list for another round, returning once the model answers without tools. A
 * content filter rejection re-sends the request until the configured retry count is used up.
 */
using System.ClientModel;
using System.Collections.Concurrent;
using System.Diagnostics;
using Attain.Core.Contract;
using Microsoft.Extensions.DependencyInjection;
using Attain.Core.Contract.Services;
using Microsoft.EntityFrameworkCore;
using OpenAI.Assistants;
using OpenAI.Chat;
using Attain.Core.Contract.Misc;
using Attain.Module.AI.Configuration;
using Attain.Module.AI.Contract.Events;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Contract.Records;
using Attain.Module.AI.Contract.Services;
using Attain.Module.AI.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Attain.Contract;
using Attain.DTO.VIM;
using Attain.Module.AI.Contract.Exceptions;
using Attain.Module.Sources.Contract.Services;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Extensions.Options;
using Microsoft.ML.Tokenizers;
using OpenAI;
using OpenAI.Images;

namespace Attain.Module.AI.Core.Utility;

public partial class ChatUtilityService
    : AiCoreUtilityService, IChatUtilityService, IServiceWithCache
{
    /// <inheritdoc />
    public async Task<List<ChatMessage>> BuildConversationHistoryAsync(IProgressHandler progressHandler, CancellationToken cancellationToken, int sessionId, string systemMessage, int[] groundedChatAttachmentIds)
    {
        // The stopwatch runs across the database load and budget walk and is stopped before the
        // final report, so the logged API time and the seconds in the completion message are the
        // same span.
        var sw = Stopwatch.StartNew();
        // Every UpdateProgressAsync call in this method, including the heartbeat's, holds this
        // one-slot semaphore so that progress calls from the main flow and the background task
        // never overlap.
        var progressLock = new SemaphoreSlim(1, 1);

        var m1 = $"Building conversation history with sliding fidelity for session #{sessionId}.";
        // This first wait uses the caller's token and runs before the heartbeat exists, so
        // cancellation here throws straight to the caller with no background task left running.
        await progressLock.WaitAsync(cancellationToken);
        try { await progressHandler.UpdateProgressAsync("info", m1, sessionId); }
        finally { progressLock.Release(); }
        Log.Info(m1);

        // Background heartbeat: fires every 5s while the method runs.
        var updateId = Guid.NewGuid().ToString();
        // The linked source stops the heartbeat either when the caller cancels or when the finally
        // block below cancels it, and the using declaration disposes it at method exit.
        using var heartbeatCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        
        // The task is started and discarded, never awaited; it catches its own exceptions, so none
        // escape into this method.
        _ = Task.Run(async () =>
        {
            while (!heartbeatCts.Token.IsCancellationRequested)
            {
                try
                {
                    // The first heartbeat is sent only after five seconds, so a build that
                    // finishes sooner sends none; cancellation during the delay throws
                    // OperationCanceledException, which ends the loop.
                    await Task.Delay(5000, heartbeatCts.Token);
                    // Waiting on the heartbeat token rather than the caller's lets the task exit
                    // promptly when the build finishes while the main flow holds the lock.
                    await progressLock.WaitAsync(heartbeatCts.Token);
                    try
                    {
                        await progressHandler.UpdateProgressAsync("progress",
                            $"Still building conversation history for session '{sessionId}'.",
                            sessionId);
                    }
                    finally
                    {
                        progressLock.Release();
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is the only way out of the loop, because every other exception
                    // is swallowed and the loop retries after the next delay.
                    break;
                }
                catch
                {
                    // swallow — progress is fire-and-forget
                }
            }
        });

        try
        {
            // Messages are read without change tracking, with their attachments and tool calls,
            // and ordered oldest first; rows whose Role contains a slash are left out of the
            // history.
            var allMessages = await Db.Set<GAIChatMessage>()
                .AsNoTracking()
                .Include(m => m.Attachments)
                .Include(m => m.ToolCalls)
                .Where(m => m.SessionId == sessionId &&
                            !m.Role.Contains("/")) // EXCLUDE assistant calls
                .OrderBy(m => m.Timestamp)
                .ToListAsync(cancellationToken);

            // An empty session gets only the system message, without the attachment catalog
            // reference that a non-empty session gets; the finally block still stops the
            // heartbeat.
            if (allMessages.Count == 0)
            {
                var m2 = $"No messages found for session #{sessionId}. Returning only system message.";
                await progressLock.WaitAsync(cancellationToken);
                try { await progressHandler.UpdateProgressAsync("info", m2, sessionId); }
                finally { progressLock.Release(); }
                Log.Info(m2);
                // A null or empty systemMessage falls back to BasicSystemMessage, which is the
                // same choice made just below for the non-empty path.
                return [ChatMessage.CreateSystemMessage(string.IsNullOrEmpty(systemMessage) ? BasicSystemMessage : systemMessage)];
            }

            var effectiveSystemMessage = string.IsNullOrEmpty(systemMessage) ? BasicSystemMessage : systemMessage;
            var systemMsgTokens = EstimateTextTokens(effectiveSystemMessage);
            // The system message is charged against the budget first. For example, a budget of
            // 1000 and a 150-token system message leave 850 tokens for history.
            var availableForHistory = AVAILABLE_BUDGET - systemMsgTokens;

            var m3 = $"Token budget: {AVAILABLE_BUDGET}, System message: {systemMsgTokens}, Available: {availableForHistory}";
            await progressLock.WaitAsync(cancellationToken);
            try { await progressHandler.UpdateProgressAsync("info", m3, sessionId, systemMsgTokens, availableForHistory); }
            finally { progressLock.Release(); }
            Log.Info(m3);

            var messages = new List<HistoryItem>();
            var totalMessages = allMessages.Count;

            // Walking backward gives the newest messages first claim on the budget, so when space
            // runs out it is the oldest ones that are dropped.
            for (var i = allMessages.Count - 1; i >= 0; i--)
            {
                var msg = allMessages[i];
                // With 10 messages, index 9 gives position 0 and index 0 gives position 9; the
                // position and the total are passed on so the token calculation can treat a
                // message by its age.
                var positionFromEnd = totalMessages - i - 1; // 0 = newest

                // Each message is turned into a HistoryItem whose Tokens are compared against the
                // remaining budget and whose Message goes into the result; the grounded attachment
                // ids and the remaining budget are passed through as well.
                var processed = await CalculateMessageTokensAsync(msg, positionFromEnd, totalMessages, availableForHistory, groundedChatAttachmentIds);

                // A message is kept only if it fits whole. With 300 tokens remaining, a 120-token
                // message is kept and leaves 180.
                if (processed.Tokens <= availableForHistory)
                {
                    messages.Add(processed);
                    availableForHistory -= processed.Tokens;
                    var m4 = $"Included message {i} (position={positionFromEnd}): {processed.Tokens} tokens, remaining budget: {availableForHistory}";
                    await progressLock.WaitAsync(cancellationToken);
                    try { await progressHandler.UpdateProgressAsync("info", m4, sessionId, i, positionFromEnd, processed.Tokens, availableForHistory); }
                    finally { progressLock.Release(); }
                    Log.Info(m4);
                }
                else
                {
                    // With i = 3, indexes 0 through 3 are dropped, which is the i + 1 oldest
                    // messages reported here.
                    var m5 = $"Stopping at message {i}: would need {processed.Tokens} tokens but only {availableForHistory} remaining. Cut off {i + 1} oldest messages.";
                    await progressLock.WaitAsync(cancellationToken);
                    try { await progressHandler.UpdateProgressAsync("info", m5, sessionId, i, positionFromEnd, processed.Tokens, availableForHistory); }
                    finally { progressLock.Release(); }
                    Log.Info(m5);
                    // Stopping at the first message that does not fit keeps the history an
                    // unbroken run of the newest messages; an older, smaller message that would
                    // still fit is not added after the gap.
                    break;
                }
            }

            // Items were collected newest first, so they are reversed to restore chronological
            // order before the prompt is assembled.
            messages.Reverse();

            // The system message always comes first, ahead of every history message.
            var history = new List<ChatMessage>
            {
                ChatMessage.CreateSystemMessage(effectiveSystemMessage)
            };

            foreach (var item in messages)
                history.Add(item.Message);

            // Server-side catalog: commonly NOT in prompt; model uses gai-fetch / gai-peek when needed.
            var catRef = FormatAttachmentCatalogReference(
                await GetSessionAttachmentCatalogAsync(sessionId, cancellationToken), 200, groundedChatAttachmentIds);
            // The catalog reference, built with a limit argument of 200 and the grounded
            // attachment ids, is appended as a second system message after all history messages.
            history.Add(ChatMessage.CreateSystemMessage(catRef));
            
            sw.Stop();
            // The trace records the elapsed build time under this class's name and the calling
            // method's name.
            Log.TraceApi(this.GetType().Name, Utils.GetMethodName(), sw.Elapsed);
            
            // Tokens used are the budget minus what remains, which counts the system message
            // tokens as well as the history tokens, because the remaining figure started out as
            // the budget minus the system message.
            var m6 = $"Completed building conversation history for session #{sessionId} with {history.Count - 1} messages (including system messages) using {AVAILABLE_BUDGET - availableForHistory} tokens in {sw.Elapsed.TotalSeconds:F2} seconds.";
            await progressLock.WaitAsync(cancellationToken);
            try { await progressHandler.UpdateProgressAsync("info", m6, sessionId, sw.Elapsed.TotalSeconds); }
            finally { progressLock.Release(); }
            Log.Info(m6);
            
            return history;
        }
        finally
        {
            // Cancelling in finally stops the heartbeat on every exit: a normal return, the
            // empty-session return, cancellation and any exception from the database or the token
            // calculation.
            heartbeatCts.Cancel();
        }
    }

    /// <inheritdoc />
    public async Task<ChatExecutionResult> ExecuteChatCompletionAsync(IProgressHandler progressHandler, CancellationToken cancellationToken, int sessionId, ChatCompletionRequest request, List<ChatMessage> messages, ChatCompletionOptions chatCompletionOptions)
    {
        // Tool calls gather here across all rounds, and the full list is returned with the final
        // answer.
        var toolCalls = new List<ChatToolCallModel>();

        // Retry configuration for content filter — persisted to ModuleConfig, reloaded on every call
        var maxContentFilterRetries = (int)await ConfigService.GetModuleConfigValueAsync(ConfigKeys.ContentFilterMaxRetries, cancellationToken);
        // Both settings are read again on every call and unboxed with an int cast, so the stored
        // config values must be boxed ints or the cast throws.
        var retryDelaySeconds = (int)await ConfigService.GetModuleConfigValueAsync(ConfigKeys.ContentFilterRetryDelaySeconds, cancellationToken);

        // The retry count covers the whole call and is never reset after a successful round, so
        // content filter rejections in different rounds all count toward the same limit.
        var completionRetryCount = 0;
        // The loop ends only by returning a model answer without tool calls or by throwing.
        while (true)
        {
            
            try
            {
                // Cancellation is checked at the start of every round and every retry, before a
                // client is requested.
                cancellationToken.ThrowIfCancellationRequested();
                
                var completionSw = Stopwatch.StartNew();
                
                // A client is fetched fresh for every round and every retry; the endpoint it comes
                // with is recorded on the assistant message when capture is enabled.
                var (chatClient, endpoint) = await GetNextChatClientAsync();
                var result = await chatClient.CompleteChatAsync(messages, chatCompletionOptions, cancellationToken);
                
                completionSw.Stop();
                // The retry count goes to the trace only after at least one content filter retry;
                // otherwise null is passed.
                Log.TraceApi("OpenAI", Utils.GetMethodName(), completionSw.Elapsed, retryCount: completionRetryCount > 0 ? completionRetryCount : null);

                var chatCompletion = result.Value;
                // Tool calls count only when the skill catalog is enabled; with it disabled,
                // requested tool calls are ignored and the turn is treated as final.
                var hasTools = request.EnableSkillCatalog && chatCompletion.ToolCalls.Count > 0;
                // A new session object carries only the fields to write, and the session update is
                // stored before the assistant message. Progress is set to 30 when tool calls
                // follow and to 100 when the turn is final.
                var sessionUpdate = new GAIChatSession();
                EnsureSessionExternalId(sessionUpdate, Guid.NewGuid().ToString());
                sessionUpdate.LastAssistantMessageJson = JsonConvert.SerializeObject(chatCompletion);
                sessionUpdate.LastProcessingCompletedUtc = DateTime.UtcNow;
                sessionUpdate.ProcessingProgress.LastProgressText = hasTools
                    ? "Completed model turn with tool invocations."
                    : "Completed model turn.";
                sessionUpdate.ProcessingProgress.LastProgressPercentage = hasTools ? 30 : 100;
                sessionUpdate.ProcessingProgress.LastProcessedMessage = null;
                sessionUpdate.ProcessingProgress.TotalMessages = 0;
                await Storage.UpdateSessionAsync(sessionId, sessionUpdate, cancellationToken);

                // Store assistant message
                var assistantMessage = new GAIChatMessage
                {
                    SessionId = sessionId,
                    Role = ChatMessageRole.Assistant.ToString(),
                    JsonContent = request.RequestConfiguration.CaptureMessagesAndToolCallsJson ? JsonConvert.SerializeObject(chatCompletion) : null,
                    Content = chatCompletion.Content != null && chatCompletion.Content.Count > 0 ? chatCompletion.Content[0].Text : "",
                    Timestamp = DateTime.Now,
                    Model = request.Chat.Model,
                    CreatedBy = sessionId.ToString(),
                    DeploymentName = request.RequestConfiguration.CaptureMessagesAndToolCallsJson ? endpoint.DeploymentName : null,
                    Endpoint = request.RequestConfiguration.CaptureMessagesAndToolCallsJson ? endpoint.Endpoint : null,
                    ParentEntityId = request.RequestConfiguration.AssistantMessageParentId.GetValueOrDefault(),
                    ParentEntityType = request.RequestConfiguration.AssistantMessageParentType,
                    SkillName = request.RequestConfiguration.AssistantMessageSkillName
                };
                // The saved message is kept because its Id links every tool call row below, and
                // its ToolCalls collection gets each result added to it.
                var savedAssistantMsg = await Storage.AddMessageAsync(assistantMessage, cancellationToken);

                // If no tool calls, we're done
                if (!request.EnableSkillCatalog || chatCompletion.ToolCalls.Count == 0)
                {
                    // Only the text of the first content part is returned, or an empty string when
                    // there is none; the tool calls from earlier rounds go with it.
                    var content = chatCompletion.Content != null && chatCompletion.Content.Count > 0 ? chatCompletion.Content[0].Text : "";
                    return new ChatExecutionResult(content, toolCalls);
                }

                // A single progress line names every function the model asked for in this round
                // before any of them run.
                await progressHandler.UpdateProgressAsync("info", $"Running {string.Join(", ", chatCompletion.ToolCalls.Select(tc => tc.FunctionName))}.", sessionId, cancellationToken: cancellationToken);

                // Process tool calls
                var enumerator = chatCompletion.ToolCalls.GetEnumerator();

                // The counter is 1-based and advances once per tool call.
                var i = 0;
                while (enumerator.MoveNext())
                {
                    var toolCall = enumerator.Current;
                    i++;
                    var progress = (int)((double)i / chatCompletion.ToolCalls.Count * 40) +30;

                    // Each tool call is independent; a failure in one MUST NOT
                    // abort the remaining calls.  All exceptions — including
                    // OperationCanceledException from an individual HttpClient
                    // call — are caught by this handler, which synthesises an
                    // error response for the model and lets the loop proceed.
                    Attain.Module.AI.Contract.Models.GSToolResponse genericResponse;
                    var toolSw = Stopwatch.StartNew();
                    string? toolPathIndicator = null;
                    try
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var arguments = toolCall.FunctionArguments.ToString();
                        // The function is called by name with its arguments as a raw string; what
                        // it returns decides which of the three response shapes below is built.
                        var functionResponse = await CallFunctionAsync(toolCall.FunctionName, arguments, cancellationToken);
                        var callLogMsg = $"{request.Chat.Model}: Called function '{functionResponse.Name}' with res: {functionResponse.JsonResponse}";
                        await progressHandler.UpdateProgressAsync("info", callLogMsg, cancellationToken: cancellationToken);
                        Log.Info(callLogMsg);

                        // Use ToolCallResultModel when the action returned one
                        // (action-level validation failed → error string), otherwise fall back
                        // to synthesising a GSToolResponse from the raw JSON.
                        if (functionResponse.ToolCallResult != null)
                        {
                            // A returned ToolCallResult is always recorded as a failure. When
                            // there is no hint but an expected schema is present, the synthesised
                            // hint points the model to the catalog call for that action.
                            var trc = functionResponse.ToolCallResult;
                            toolPathIndicator = trc.PathIndicator;
                            genericResponse = new Attain.Module.AI.Contract.Models.GSToolResponse
                            {
                                Action              = trc.ActionName,
                                Success             = false,
                                Error               = trc.Error ?? "Tool call failed.",
                                ExpectedArgFormat   = trc.ExpectedSchema,     // assign directly – string? -> string?
                                Hint                = trc.Hint ?? (trc.ExpectedSchema != null
                                                          ? $"Your '{trc.ActionName}' call had invalid arguments. " +
                                                            $"Call 'gai-catalog {{\"topics\": [\"{trc.ActionName}\"]}}' to get the exact schema."
                                                          : null),
                                Result              = null,
                                IsUserError         = trc.IsUserError
                            };
                        }
                        else
                        {
                            try
                            {
                                // A null JSON response is treated as an empty string so the marker
                                // checks below cannot fail on null.
                                var genericJson = functionResponse.JsonResponse ?? "";
                                // All three markers must appear in the raw text for the response
                                // to count as a still-running task; the payload is then kept as
                                // Result while the call is marked failed with a timeout error.
                                if (genericJson.Contains("partial_data") &&
                                    genericJson.Contains("started_at")    &&
                                    genericJson.Contains("Task is still running"))
                                {
                                    genericResponse = new Attain.Module.AI.Contract.Models.GSToolResponse
                                    {
                                        Action = functionResponse.Name, Success = false,
                                        Error  = "Operation timed out",
                                        ExpectedArgFormat = null,
                                        Hint   = "The operation is taking longer than expected. " +
                                                 "Check gai-job 'status' later to retrieve results.",
                                        Result = genericJson, IsUserError = false
                                    };
                                }
                                else
                                {
                                    // Any other payload counts as a success and its JSON is passed
                                    // along as Result without being parsed.
                                    genericResponse = new Attain.Module.AI.Contract.Models.GSToolResponse
                                    {
                                        Action = functionResponse.Name, Success = true,
                                        Result = genericJson, ExpectedArgFormat = null,
                                        Hint   = null, Error = null, IsUserError = false
                                    };
                                }
                            }
                            catch
                            {
                                // If building the response throws, the raw JSON is passed along as
                                // a success in the same shape as the normal path.
                                genericResponse = new Attain.Module.AI.Contract.Models.GSToolResponse
                                {
                                    Action = functionResponse.Name, Success = true,
                                    Result = functionResponse.JsonResponse,
                                    ExpectedArgFormat = null, Hint = null, Error = null, IsUserError = false
                                };
                            }
                        }
                    }
                    catch (Exception toolEx)
                    {
                        // Catch EVERYTHING — exceptions, cancellation, assertion errors,
                        // HTTP faults, JSON errors — synthesise an error GSToolResponse so
                        // the loop continues with remaining tool calls.
                        var toolErrorType = toolEx.GetType().Name;
                        // The summary carries the exception's type name and message, for example
                        // "[HttpRequestException] …", and it is both logged and sent back to the
                        // model as the error.
                        var toolSummary   = $"Tool call '{toolCall.FunctionName}' failed: [{toolErrorType}] {toolEx.Message}";
                        Log.Warn(toolSummary);
                        // CancellationToken.None lets this warning go out even when the caller's
                        // token is what caused the failure.
                        await progressHandler.UpdateProgressAsync("warn", $"Tool '{toolCall.FunctionName}' raised an exception; skipping and continuing.", cancellationToken: CancellationToken.None);

                        genericResponse = new Attain.Module.AI.Contract.Models.GSToolResponse
                        {
                            Action            = toolCall.FunctionName,
                            Success           = false,
                            Error             = toolSummary,
                            ExpectedArgFormat = null,
                            Hint              = $"The call to '{toolCall.FunctionName}' raised an unexpected exception. " +
                                                $"Check the arguments and try again.",
                            Result            = null,
                            IsUserError       = false
                        };
                    }

                    toolSw.Stop();
                    // The action name falls back to the function name, then to an empty string, so
                    // the tool trace always gets a non-null name.
                    var actionForLog = genericResponse.Action ?? toolCall.FunctionName ?? "";
                    // Responses that carry no ToolCallResult path are traced as NATIVE.
                    var pathIndicator = genericResponse.ToolCallResult?.PathIndicator ?? toolPathIndicator ?? "NATIVE";
                    Log.TraceTool(actionForLog, toolSw.Elapsed, pathIndicator);
                    
                    // Serialize GSToolResponse to JSON
                    var serializedResponse = JsonConvert.SerializeObject(genericResponse, Attain.Core.Contract.Misc.Utils.CompactSerializerSettings);
                    
                    // Each row stores the serialized response together with its success, error and
                    // hint fields, and is linked to the saved assistant message.
                    var toolCallDb = new GAIChatToolCall
                    {
                        MessageId = savedAssistantMsg.Id,
                        ToolCallId = toolCall.Id,
                        FunctionName = toolCall.FunctionName,
                        FunctionArguments = toolCall.FunctionArguments.ToString(),
                        FunctionResponse = serializedResponse,
                        Success = genericResponse.Success,
                        Action = genericResponse.Action,
                        IsUserError = genericResponse.IsUserError,
                        Error = genericResponse.Error,
                        ExpectedArgFormat = genericResponse.ExpectedArgFormat,
                        Hint = genericResponse.Hint
                    };
                    // The message is updated after every single call, so results already stored
                    // stay in place if a later call's storage or progress step throws.
                    savedAssistantMsg.ToolCalls.Add(toolCallDb);
                    await Storage.UpdateMessageAsync(savedAssistantMsg.Id, savedAssistantMsg, cancellationToken);

                    // The model pairs the model's tool call with its stored row for the caller.
                    toolCalls.Add(new ChatToolCallModel
                    {
                        ToolCall = toolCall,
                        Response = toolCallDb
                    });

                    // Add GSToolResponse (serialized to JSON) as a tool call message
                    messages.Add(new AssistantChatMessage(new ChatToolCall(
                        toolCall.Id,
                        toolCall.FunctionName,
                        toolCall.FunctionArguments)));
                    // For each call, an assistant message carrying only that call and then its
                    // tool result are appended to the caller's own list, which the next round
                    // sends as its prompt.
                    messages.Add(new ToolChatMessage(toolCall.Id, serializedResponse));
                }

                // Continue the loop for another round
                continue;
            }
            catch (ClientResultException ex)
            {
                // Check if this is a content filter error
                if (OpenAiErrorHelper.IsContentFilterResponse(ex))
                {
                    // Only content filter rejections count here; any other ClientResultException
                    // is rethrown at once.
                    completionRetryCount++;
                    
                    // With a maximum of 2, the first and second rejections are retried and the
                    // third throws, so at most maximum + 1 requests are made.
                    if (completionRetryCount > maxContentFilterRetries)
                    {
                        var message = $"Content filter rejected request after {maxContentFilterRetries} retry attempts.";
                        Log.Error(message);
                        await progressHandler.UpdateProgressAsync("error", message, cancellationToken: cancellationToken);
                        // A bare throw rethrows the original exception with its stack trace after
                        // the error is logged and reported.
                        throw;
                    }
                    
                    // Delay before retry (skip delay on first retry for faster initial attempt)
                    if (completionRetryCount > 1 && retryDelaySeconds > 0)
                    {
                        // Only retries from the second on wait, and only when the delay setting is
                        // positive; the first retry is sent at once.
                        Log.Info($"Content filter detected, retrying in {retryDelaySeconds}s (attempt {completionRetryCount}/{maxContentFilterRetries + 1})");
                        await progressHandler.UpdateProgressAsync("warn", $"Content filter triggered, retrying in {retryDelaySeconds}s (attempt {completionRetryCount} of {maxContentFilterRetries + 1})...", cancellationToken: cancellationToken);
                        // The delay observes the caller's token, so cancellation while waiting
                        // ends the method with OperationCanceledException.
                        await Task.Delay(TimeSpan.FromSeconds(retryDelaySeconds), cancellationToken);
                    }
                    else
                    {
                        Log.Info($"Content filter detected, retrying (attempt {completionRetryCount}/{maxContentFilterRetries + 1})");
                        // The retry re-sends the same message list, including any tool calls and
                        // results appended in earlier rounds.
                        await progressHandler.UpdateProgressAsync("warn", $"Content filter triggered, retrying (attempt {completionRetryCount} of {maxContentFilterRetries + 1})...", cancellationToken: cancellationToken);
                    }
                    
                    // Continue loop to retry
                    continue;
                }
                
                // Not a content filter error, rethrow
                throw;
            }

        }
    }
}
