/*
 * Runs a streaming chat exchange with the model, lets it call registered tools over up to ten
 * turns, and builds the text and history that surround that exchange. CallChatStreamingAsync
 * drives the loop: each StreamOneCompletionAsync turn streams text to the progress handler and
 * rebuilds tool calls from fragments, then ExecuteToolCallAsync runs each requested tool and
 * appends its result to the same message list the next turn reads. That list is changed in place,
 * so the caller's list ends up holding the assistant tool-call and tool-result messages. Other
 * members pick fixed grounding instructions by mode, reuse or store a session's system prompt,
 * find the latest user message and turn stored messages into token-counted history items.
 */
namespace Attain.Module.AI.Core.Utility;

using Attain.Contract;
using Attain.Core.Contract;
using Attain.Module.AI.Configuration;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Core.Tools;
using Attain.Module.AI.Storage;
using DocumentFormat.OpenXml.Presentation;
using global::OpenAI.Chat;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Transactions;

// Chat utility service
public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService
{
   /// <summary>
   /// Alternates model turns and tool runs until a turn asks for no tools or ten turns have passed,
   /// then may set the session title. Text from every turn is joined into one string, so text
   /// streamed before a tool call is kept alongside the final answer.
   /// </summary>
   private async Task<ChatExecutionResult> CallChatStreamingAsync(
      List<ChatMessage> messages,
      ChatCompletionOptions chatCompletionOptions,
      ChatCompletionRequest request,
      IProgressHandler progressHandler,
      CancellationToken cancellationToken)
   {
      // Get model balancer instance
      (ChatClient chatClient, var deployment) = await GetChatClientInstanceAsync(cancellationToken);

      // Collects only tools that were found and run, across all turns, for the returned result.
      var allToolCalls = new List<ChatToolCallModel>();
      var assistantContent = new StringBuilder();
      // Caps model turns; if the tenth turn still asks for tools, those tools run and their
      // results are added to messages, but no further model turn follows.
      var maxIterations = 10;
      var iteration = 0;
      // Apply returns non-null only when the options were changed to force a tool for this
      // message, which is what makes the later Release call needed.
      var forcedTool = ForcedToolChoice.Apply(chatCompletionOptions, request.Message) != null;

      while (iteration < maxIterations)
      {
         iteration++;

         // Each turn sends the whole message list, including tool results appended by earlier
         // turns.
         var turnResult = await StreamOneCompletionAsync(chatClient, messages, chatCompletionOptions, progressHandler, cancellationToken);

         // ToolChoice is single-turn — release it regardless of whether the
         // model actually invoked the function, so the follow-up streaming
         // turn isn't forced into another tool call.
         if (forcedTool)
         {
            ForcedToolChoice.Release(chatCompletionOptions);
            forcedTool = false;
         }

         // Turns that only request tools usually carry no text, so empty content is skipped rather
         // than appended.
         if (!string.IsNullOrEmpty(turnResult.Content))
            assistantContent.Append(turnResult.Content);

         // No tool calls means the model has answered, so the loop ends here rather than at the
         // iteration cap.
         if (turnResult.ToolCalls == null || turnResult.ToolCalls.Count == 0)
            break;

         // Otherwise add the assistant's request to history
         messages.Add(ChatMessage.CreateAssistantMessage(turnResult.ToolCalls));

         // Tools run one at a time in the order the model listed them, and each appends its own
         // tool message before the next runs.
         foreach (var toolCall in turnResult.ToolCalls)
            await ExecuteToolCallAsync(toolCall, request, progressHandler, allToolCalls, messages, cancellationToken);
      }

      // A missing or non-positive session id skips titling, so requests without a saved session
      // never touch the database here.
      if (request.SessionId.HasValue && request.SessionId.Value > 0)
      {
         var chatSession = await Db.Set<GAIChatSession>()
                                   .FirstOrDefaultAsync(s => s.Id == request.SessionId.Value, cancellationToken);
         // Changes are saved only when TryApply reports that it set a title, so a session that
         // already has one costs a single read.
         if (Attain.Module.AI.Core.Utility.ChatSessionTitle.TryApply(chatSession, request.Message))
            await Db.SaveChangesAsync(cancellationToken);
      }

      // A null deployment yields an empty deployment name instead of null.
      return new ChatExecutionResult
      {
         AssistantContent = assistantContent.ToString(),
         ToolCalls = allToolCalls,
         DeploymentName = deployment?.Name ?? string.Empty
      };
   }

   /// <summary>
   /// Streams one model reply, forwarding each text fragment as a "token" progress event while
   /// rebuilding any tool calls from their streamed pieces.
   /// </summary>
   private async Task<StreamingTurnResult> StreamOneCompletionAsync(
      ChatClient chatClient,
      List<ChatMessage> messages,
      ChatCompletionOptions options,
      IProgressHandler progressHandler,
      CancellationToken cancellationToken)
   {
      var content = new StringBuilder();
      // Keyed by the tool call index in the stream, because one call's id, name and arguments
      // arrive spread over many updates.
      var toolCallBuilders = new Dictionary<int, StreamingToolCallBuilder>();
      var finishReason = (ChatFinishReason?)null;

      // Cancellation passes into the stream, so stopping the request ends the enumeration
      // mid-reply.
      await foreach (var update in chatClient.CompleteChatStreamingAsync(messages, options, cancellationToken))
      {
         if (update.ContentUpdate is not null)
         {
            foreach (var part in update.ContentUpdate)
            {
               if (!string.IsNullOrEmpty(part.Text))
               {
                  content.Append(part.Text);
                  // Each fragment is reported as soon as it arrives, before the full reply is
                  // known.
                  await progressHandler.ReportProgressAsync("token", part.Text);
               }
            }
         }

         if (update.ToolCallUpdates is not null)
         {
            foreach (var toolCallUpdate in update.ToolCallUpdates)
            {
               // The first update for an index creates its builder; later updates for that index
               // add to it.
               if (!toolCallBuilders.TryGetValue(toolCallUpdate.Index, out var builder))
               {
                  builder = new StreamingToolCallBuilder();
                  toolCallBuilders[toolCallUpdate.Index] = builder;
               }
               // Id and name are kept only when non-empty, so later updates that omit them don't
               // blank values set earlier.
               if (!string.IsNullOrEmpty(toolCallUpdate.ToolCallId))
                  builder.Id = toolCallUpdate.ToolCallId;
               if (!string.IsNullOrEmpty(toolCallUpdate.FunctionName))
                  builder.FunctionName = toolCallUpdate.FunctionName;
               // Argument JSON comes in pieces that are only valid once joined, so they are
               // appended in arrival order.
               if (toolCallUpdate.FunctionArgumentsUpdate is not null)
                  builder.Arguments.Append(toolCallUpdate.FunctionArgumentsUpdate.ToString());
            }
         }

         // The last finish reason seen wins; updates without one leave it unchanged.
         if (update.FinishReason.HasValue)
            finishReason = update.FinishReason.Value;
      }

      List<ChatToolCall>? toolCalls = null;
      if (toolCallBuilders.Count > 0)
      {
         // Sorting by index restores the model's order of calls; a missing id or name becomes an
         // empty string.
         toolCalls = toolCallBuilders.OrderBy(kvp => kvp.Key)
                                     .Select(kvp => ChatToolCall.CreateFunctionToolCall(
                                                kvp.Value.Id ?? string.Empty,
                                                kvp.Value.FunctionName ?? string.Empty,
                                                BinaryData.FromString(kvp.Value.Arguments.ToString())))
                                     .ToList();
      }

      return new StreamingTurnResult
      {
         Content = content.ToString(),
         ToolCalls = toolCalls,
         FinishReason = finishReason
      };
   }

   /// <summary>
   /// Copies the request's session, grounding ids and general-knowledge flag onto the tool before
   /// it runs, since the tool reads them from its own properties.
   /// </summary>
   internal static void SetToolContext(IChatTool tool, ChatCompletionRequest request)
   {
      tool.SessionId = request.SessionId;
      tool.GroundingSourceIds = request.SourcesGrounding?.SourceIds;
      tool.GroundingChatAttachmentIds = request.ChatAttachmentIds?.ToArray();
      tool.GroundingAttainAttachmentIds = request.AttainAttachmentIds?.ToArray();
      // A null grounding makes the lifted comparison false, so both a missing grounding and a
      // workspace id of 0 give null.
      tool.GroundingWorkspaceId = request.WorkspacesGrounding?.WorkspaceId > 0
         ? request.WorkspacesGrounding.WorkspaceId
         : null;
      // With no UI context, general knowledge stays allowed.
      tool.GeneralKnowledgeAllowed = request.UiContext?.GeneralAi ?? true;
   }

   /// <summary>
   /// Runs one requested tool, reports start and finish events, and always adds a tool message
   /// carrying the result so the next turn has a reply for that call id.
   /// </summary>
   private async Task ExecuteToolCallAsync(
      ChatToolCall toolCall,
      ChatCompletionRequest request,
      IProgressHandler progressHandler,
      List<ChatToolCallModel> allToolCalls,
      List<ChatMessage> messages,
      CancellationToken cancellationToken)
   {
      // Missing arguments are sent to the tool and reported as an empty JSON object.
      var argumentsJson = toolCall.FunctionArguments?.ToString() ?? "{}";
      await progressHandler.ReportProgressAsync(
         "tool_call",
         $"Executing tool: {toolCall.FunctionName}",
         new { tool = toolCall.FunctionName, arguments = argumentsJson });
      // Tools are matched by exact name against the registered list; the first match wins.
      var tool = _chatTools.FirstOrDefault(t => t.Name == toolCall.FunctionName);
      var toolDuration = TimeSpan.Zero;

      string result;
      // The matched tool instance gets this request's context just before it runs, overwriting
      // whatever an earlier call set.
      if (tool is not null)
      {
         SetToolContext(tool, request);

         var sw = Stopwatch.StartNew();
         result = await tool.ExecuteAsync(argumentsJson);
         sw.Stop();
         toolDuration = sw.Elapsed;

         // Only successful lookups are recorded, with the full result and measured run time.
         allToolCalls.Add(new ChatToolCallModel
         {
            Id = toolCall.Id,
            Type = "function",
            FunctionName = toolCall.FunctionName,
            Arguments = argumentsJson,
            Result = result,
            Duration = toolDuration
         });
      }
      else
      {
         // An unknown tool gets this error text as its result, is not recorded in allToolCalls and
         // reports a duration of zero.
         result = $"Error: Tool '{toolCall.FunctionName}' not found.";
      }

      // Truncate the SSE event body only; DB, ToolCallModel.Result, history and AI context keep full result.
      var resultForEvent = result != null && result.Length > ToolResultEventLimit
         ? result.Substring(0, ToolResultEventLimit)
         : result;
      // The truncated flag is true only when Substring produced a new string, which happens only
      // when the result exceeded ToolResultEventLimit; a result one char over the limit is cut to
      // exactly the limit.
      await progressHandler.ReportProgressAsync(
         "tool_result",
         $"Tool completed: {toolCall.FunctionName} ({toolDuration.TotalSeconds:F2}s)",
         new
         {
            tool = toolCall.FunctionName,
            durationSeconds = toolDuration.TotalSeconds,
            id = toolCall.Id,
            arguments = argumentsJson,
            result = resultForEvent,
            truncated = resultForEvent != null && !ReferenceEquals(resultForEvent, result)
         });

      // The untruncated result goes back to the model, with null replaced by an empty string.
      messages.Add(ChatMessage.CreateToolMessage(toolCall.Id, result ?? string.Empty));
   }

   /// <summary>
   /// Returns the highest id among the session's user messages, read without tracking.
   /// </summary>
   private async Task<int> GetLatestUserMessageIdAsync(int sessionId, CancellationToken cancellationToken)
   {
      var latestMessageId = await Db.Set<GAIChatMessage>()
                                    .AsNoTracking()
                                    .Where(m => m.SessionId == sessionId && m.Role == "user")
                                    .OrderByDescending(m => m.Id)
                                    .Select(m => m.Id)
                                    .FirstOrDefaultAsync(cancellationToken);

      // FirstOrDefaultAsync gives 0 when the session has no user message, which turns into an
      // exception here.
      if (latestMessageId <= 0)
         throw new InvalidOperationException("Chat completion request must contain a valid MessageId for access logging.");

      return latestMessageId;
   }

   /// <summary>
   /// Returns the session's latest stored system prompt when it matches the given text exactly,
   /// otherwise inserts and saves a new one.
   /// </summary>
   private async Task<GAIChatSystemPrompt> GetOrCreateSystemPromptEntityAsync(
      int sessionId,
      string systemPrompt,
      CancellationToken cancellationToken)
   {
      if (string.IsNullOrWhiteSpace(systemPrompt))
         throw new ArgumentException("System prompt must be provided.", nameof(systemPrompt));

      // Only the newest prompt is compared, so switching from A to B and back to A stores a third
      // row.
      var latestPrompt = await Db.Set<GAIChatSystemPrompt>()
                                 .Where(x => x.SessionId == sessionId)
                                 .OrderByDescending(x => x.Id)
                                 .FirstOrDefaultAsync(cancellationToken);

      // Ordinal comparison means a change in case or whitespace counts as a new prompt.
      if (latestPrompt != null &&
            string.Equals(latestPrompt.Prompt, systemPrompt, StringComparison.Ordinal))
         return latestPrompt;

      var promptEntity = new GAIChatSystemPrompt
      {
         SessionId = sessionId,
         Prompt = systemPrompt
      };

      // Saving here gives the new entity its database id before it is returned.
      Db.Set<GAIChatSystemPrompt>().Add(promptEntity);
      await Db.SaveChangesAsync(cancellationToken);
      
      return promptEntity;
   }

   /// <summary>
   /// None and any unlisted mode both give an empty string, so callers get no sources instruction
   /// for them.
   /// </summary>
   private static string SelectSourcesGroundingMessage(SourcesGroundingMode mode) =>
      mode switch
      {
         SourcesGroundingMode.SourcesOnly =>
            """
            You may only use information retrieved from the provided Sources.
            You do not have access to records, signals, or external information.
            If the answer cannot be found in the Sources, say so clearly.
            Do not infer facts beyond what the Sources state.
            """,
         SourcesGroundingMode.SourcesAndChat =>
            """
            You may use Sources, records, and other permitted tools to help the user.
            Respect all access controls. Explain your reasoning when helpful.
            """,
#if false // SourcesGroundingMode has no None; the default arm below gives the same empty text
         SourcesGroundingMode.None =>
            string.Empty,
#endif
         _ => string.Empty
      };

   /// <summary>
   /// Maps each signals mode to its fixed instruction text; None and unlisted modes give an empty
   /// string.
   /// </summary>
   private static string SelectSignalsGroundingMessage(SignalsGroundingMode mode) =>
      mode switch
      {
         SignalsGroundingMode.SignalsOnly =>
            """
            You must reason ONLY over the provided Signals.
            Do not analyze or reinterpret Records or Sources beyond what is included in the Signal context.
            Do not retrieve additional data.
            If a question cannot be answered using the provided Signals, say so clearly.
            Do not generate new Signals.
            """,
         SignalsGroundingMode.Explain =>
            """
            You are explaining a single AI-generated Signal.
            Your response must be limited to explaining:
            - Why the Signal was generated
            - What underlying evidence caused it
            - What structural condition triggered it

            Do NOT:
            - Generate new Signals
            - Broaden analysis
            - Propose unrelated recommendations
            - Introduce additional records or sources not included

            Stay strictly within the provided Signal context.
            """,
         SignalsGroundingMode.SignalsAndChat =>
            """
            You may reason using provided Signals, Records, and Sources.
            Signals represent AI-generated observations and should be treated as interpretive flags.
            You may expand on them using provided context but do not generate new Signals unless explicitly asked.
            """,
#if false // SignalsGroundingMode has no None; the default arm below gives the same empty text
         SignalsGroundingMode.None =>
            string.Empty,
#endif
         _ => string.Empty
      };

   /// <summary>
   /// False selects the draft text that permits changes; true selects the read-only production
   /// text.
   /// </summary>
   private static string SelectWorkspacesGroundingMessage(bool isProduction) =>
      !isProduction
         ? """
           You are operating in a DRAFT workspace where outcomes are actively being developed.
           You may create, update, and delete achievements using the available workspace tools.
           Always confirm destructive actions (deletions, status changes) with the user before executing.
           Provide clear justification for any changes you propose.
           """
         : """
           You are operating in a PRODUCTION workspace. This workspace is READ-ONLY.
           You MUST NOT create, update, or delete any achievements or records.
           If the user requests modifications, clearly explain that the production workspace is read-only and suggest switching to a draft workspace.
           Focus on analysis, reporting, and reasoning about the current state of outcomes.
           """;

   /// <summary>
   /// Extended is the only mode that adds nothing; every other mode, including unlisted ones, gets
   /// the restricted-context statement.
   /// </summary>
   private static string SelectExtendedModeStatement(GroundingMode mode) =>
      mode switch
      {
         GroundingMode.Extended => string.Empty,
         _ =>
            """
            ## CONTEXT LIMITATIONS

            You are operating in a restricted context.
            You do NOT have access to:
            - File attachments uploaded by the user
            - Additional Sources beyond those already provided

            Do not suggest, request, or imply that the user can add attachments or select sources in this session.
            Work strictly within the provided context.
            """
      };

   /// <summary>
   /// Turns one stored message into a chat message plus a token estimate, expanding user
   /// attachments and assistant tool calls into extra text parts.
   /// </summary>
   private async Task<HistoryItem> CalculateMessageTokensAsync(
      GAIChatMessage message, 
      int messagePosition, 
      int totalMessages, 
      int remainingBudget, 
      int[] groundedChatAttachmentIds = null)
   {
      switch (message.Role)
      {
         case "user":
            {
               var contentParts = new List<ChatMessageContentPart>();
               var textContent = message.Content ?? string.Empty;
               contentParts.Add(ChatMessageContentPart.CreateTextPart(textContent));

               var tokens = EstimateTextTokens(textContent);

               // The header listing every attachment's name and id is added even when some
               // attachments are out of scope.
               if (message.Attachments?.Any() == true)
               {
                  // For two files this reads as "[User attached 2 file(s): a.pdf (ID=5), b.png
                  // (ID=9)]".
                  var attachmentHeader = $"\n[User attached {message.Attachments.Count} file(s): " +
                     $"{string.Join(", ", message.Attachments.Select(a => $"{a.FileName} (ID={a.Id})"))}]";

                  contentParts.Add(ChatMessageContentPart.CreateTextPart(attachmentHeader));
                  tokens += EstimateTextTokens(attachmentHeader);

                  foreach (var attachment in message.Attachments)
                  {
                     // Honor the Ultima UI's context-grounding checkbox: an
                     // unchecked attachment must not have its extracted content
                     // (document text, screenshot JSON, image-gen params) sent
                     // to the model. Only the [User attached...] header line
                     // still goes through, so the model knows the file exists
                     // but lost its content — matching the user's stated intent.
                     if (!IsChatAttachmentInScope(attachment.Id, groundedChatAttachmentIds))
                     {
                        var note = $"\n[Attachment {attachment.FileName} (ID={attachment.Id}) is NOT in the user's current context — the user unchecked it in the Context panel. Its content is unavailable this turn: do not answer from it, and say it is unchecked if the user asks about it.]";
                        contentParts.Add(ChatMessageContentPart.CreateTextPart(note));
                        tokens += EstimateTextTokens(note);
                        continue;
                     }

                     // The budget passed on is what remains after the tokens this message has
                     // already used, so later attachments in the same message get less.
                     var attachmentResult = await ProcessAttachmentWithFidelityAsync(attachment, messagePosition, totalMessages, remainingBudget - tokens);
                     contentParts.AddRange(attachmentResult.Parts);
                     tokens += attachmentResult.Tokens;
                  }
               }

               // Token total covers the text, the header, any out-of-scope notes and the processed
               // attachment parts.
               return new HistoryItem
               {
                  Message = ChatMessage.CreateUserMessage(contentParts),
                  Tokens = tokens
               };
            }

         // Assistant tool calls are rebuilt as plain text parts, not as tool-call messages, so the
         // history needs no matching tool messages.
         case "assistant":
            {
               var textContent = message.Content ?? string.Empty;
               var assistantParts = new List<ChatMessageContentPart> { ChatMessageContentPart.CreateTextPart(textContent) };
               var tokens = EstimateTextTokens(textContent);

               if (message.ToolCalls?.Count > 0)
               {
                  foreach (var toolCall in message.ToolCalls)
                  {
                     var isPartial = false;
                     var resultText = toolCall.Result ?? string.Empty;

                     // Results longer than SYSTEM_MESSAGE_RESERVE chars are cut to that length and
                     // marked, except for the three named tools, whose results stay whole.
                     if (resultText.Length > SYSTEM_MESSAGE_RESERVE &&
                        !new[] { "generate_outcome_map", "generate_organization_map", "database_schema" }
                        .Contains(toolCall.FunctionName))
                     {
                        isPartial = true;
                        resultText = toolCall.Result.Substring(0, SYSTEM_MESSAGE_RESERVE) + "...[truncated]";
                     }

                     // The reported size is that of the possibly cut text, including the
                     // "...[truncated]" suffix.
                     var resultContent = new StringBuilder($"\n[Tool call - func: {toolCall.FunctionName}, result size: {resultText.Length} chars");

                     // The FULL or PARTIAL label is only written when arguments exist; otherwise
                     // the header closes and the result follows directly.
                     if (!string.IsNullOrEmpty(toolCall.Arguments))
                     {
                        resultContent.Append($", args: {toolCall.Arguments}]\n\n{(isPartial ? "PARTIAL" : "FULL")} RESULT:\n");
                     }
                     else
                     {
                        resultContent.Append($"]\n\n");
                     }

                     resultContent.Append(resultText);

                     var resultMessage = resultContent.ToString();
                     assistantParts.Add(ChatMessageContentPart.CreateTextPart(resultMessage));
                     tokens += EstimateTextTokens(resultMessage);
                  }
               }

               return new HistoryItem
               {
                  Message = ChatMessage.CreateAssistantMessage(assistantParts),
                  Tokens = tokens
               };
            }

         // Any other role is sent back as a user message holding only its text.
         default:
            var textMessage = message.Content ?? string.Empty;
            return new HistoryItem
            {
               Message = ChatMessage.CreateUserMessage(textMessage),
               Tokens = EstimateTextTokens(textMessage)
            };
      }
   }

#if false // repeats StreamingToolCallBuilder of ChatUtilityService.AttachmentContent.cs
   /// <summary>
   /// Gathers one tool call's streamed id, name and argument fragments until the stream ends.
   /// </summary>
   private class StreamingToolCallBuilder
   {
      public string? Id { get; set; }
      public string? FunctionName { get; set; }
      public StringBuilder Arguments { get; set; } = new();
   }
#endif
}
