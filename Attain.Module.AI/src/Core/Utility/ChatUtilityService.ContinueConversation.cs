/*
 * Continues one chat turn for the signed-in account and reports the finished answer through an
 * IProgressHandler instead of returning it. ContinueConversationAsync drives the flow: it resolves
 * or creates the session and the caller's role, stores the user message, composes one system
 * message, builds the history, chooses the tools the caller may use, calls the model, then stores
 * the answer and an access log row. The system message draws on settings, memory, fiscal year,
 * account data and grounding. The request object is shared state: the session and message ids are
 * written back into it, and the permission check reads the session.Role set during session
 * resolution. Failures are reported as an error response and rethrown, while cancellation is
 * rethrown without a report. Deployment selection rebuilds a shared load balancer from the active
 * database rows on every call.
 */
using System.Linq;
using System.Text;
using System.Text.Json;
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Module.AI.Configuration;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Contract.Services;
using Attain.Module.AI.Core.Tools;
using Attain.Module.AI.Core.Chats;
using Attain.Module.AI.Storage;
using Attain.Module.Sources.Contract.Services;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using OpenAI.Chat;
using OpenAI.Embeddings;
using OpenAI.Images;
namespace Attain.Module.AI.Core.Utility;

public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService
{
    /// <summary>
    /// Any failure after the message check is reported as a ChatCompletionResponse with Success
    /// false and the exception text, then rethrown, so the caller sees it both through the handler
    /// and as an exception.
    /// </summary>
    [LogBefore("continue conversation for session")]
    public async Task ContinueConversationAsync(ChatCompletionRequest request, IProgressHandler progressHandler, CancellationToken cancellationToken = default)
    {
        // This check runs before the try, so an empty or whitespace message throws with no error
        // report to the handler and no database access.
        if (string.IsNullOrWhiteSpace(request.Message))
            throw new ArgumentException("Message cannot be empty.", nameof(request));

        // It is declared outside the try so the error response can carry it; it stays 0 when the
        // failure happens before the history is built.
        int estimatedTokens = 0;

        try
        {
            // Get Chat Setting
            var settings = await Db.Set<GAIChatSetting>().AsNoTracking().OrderBy(x => x.Id).FirstOrDefaultAsync(cancellationToken) ?? throw new InvalidOperationException("Chat settings not found.");

            // Get or create chat session
            var session = await GetOrCreateChatSessionAsync(request, progressHandler, cancellationToken);

            // Assert the caller is the session owner or a permitted participant
            if (session.Role != Role.Owner && session.Role != Role.Collaborator)
            {
                // Only List, the role owners and new sessions get, and Execute may send. A
                // participant resolved to any other mask is stopped here.
                await progressHandler.ReportProgressAsync("error",
                    "You do not have permission to send messages in this chat session.");
                Log.Warning($"Unauthorized access attempt to chat session #{session.Id}.");
                throw new UnauthorizedAccessException("Unauthorized access.");
            }

            // Save user
            if (!request.MessageId.HasValue)
            {
                // A user row is written only when the caller gave no MessageId. A supplied id is
                // taken as an already stored message, and nothing new is added.
                var message = new GAIChatMessage()
                {
                    SessionId = session.Id,
                    Role = "user",
                    Content = request.Message,
                    Timestamp = DateTime.UtcNow
                };
                Db.Set<GAIChatMessage>().Add(message);
                await Db.SaveChangesAsync(cancellationToken);

                // Saving above assigns the generated Id. It is written back here so the access log
                // below can reference the stored user message.
                request.MessageId = message.Id;
            }

            // compose SINGLE combined system message and include Instructions
            var systemMessage = await BuildSystemMessageAsync(settings, session, request, request.Message, cancellationToken);

            // Build messages with sliding fidelity
            var messages = await BuildConversation(progressHandler, cancellationToken, session.Id, systemMessage, request.ChatAttachmentIds?.ToArray());

            // Insert UI context note after the latest user user message (if any)
            UiContextComposer.InsertNote(messages, request.UiContext);

            // Insert optional Attain app attachments (images fully embedded)
            await InsertAttainAttachmentsAsync(messages, request.AttainAttachmentIds);

            // Configure chat options
            var options = ConfigureChatCompletions(request, settings);

            // Estimate total tokens
            estimatedTokens = EstimateTotalTokens(messages);

            // The same estimate goes into the final response and, for failures after this point,
            // into the error response.
            await progressHandler.ReportProgressAsync("debug", $"Built conversation history with {messages.Count} messages. Estimated input tokens: {estimatedTokens}");

            // Call chat with tools
            var chatExecution = await CompleteChatWithToolsAsync(request, messages, options, cancellationToken);

            // Save assistant response
            var assistantMessage = await SaveAssistantMessageAsync(session.Id, chatExecution.AssistantContent, chatExecution.ToolCalls, cancellationToken);

            // Log access
            var systemPromptEntity = await GetOrCreateSystemPromptEntityAsync(session.Id, systemMessage, cancellationToken);

            // When the id was generated above it is already set, so this mainly rejects a
            // caller-supplied id of zero or less.
            if (!request.MessageId.HasValue || request.MessageId.Value <= 0)
            {
                Log.Warning($"Missing or invalid MessageId while logging chat access for session #{session.Id}. ContinueConversationAsync callers must provide MessageId.");
                throw new InvalidOperationException("Chat completion request must contain a valid MessageId for access logging.");
            }

            // Ties the user message to the stored system prompt row and to the deployment name
            // that served the call, so each answer can be traced to its inputs.
            var accessLog = new GAIChatAccessLog
            {
                SessionId = session.Id,
                MessageId = request.MessageId.Value,
                SystemPromptId = systemPromptEntity.Id,
                DeploymentName = chatExecution.DeploymentName,
                AccessedAt = DateTime.UtcNow,
            };
            Db.Set<GAIChatAccessLog>().Add(accessLog);
            await Db.SaveChangesAsync(cancellationToken);

            // Retrieve title
            var sessionTitle = await Db.Set<GAIChatSession>()
            .Where(s => s.Id == session.Id)
            .Select(s => s.Title)
            .FirstOrDefaultAsync(cancellationToken);

            // Return FULL response (not streamed)
            var fullResponse = new ChatCompletionResponse
            {
                SessionId = session.Id,
                Title = sessionTitle ?? session.Title,
                Message = assistantMessage,
                Success = true,
                EstimatedInputTokens = estimatedTokens,
                UserMessageId = request.MessageId
            };

            // The title comes from a projection query, which reads the stored value rather than
            // the tracked entity, so a title written to the database during the call is reported;
            // the in-memory title is only the fallback. The response goes out as the "response"
            // kind, and the method itself returns nothing.
            await progressHandler.ReportProgressAsync("response", "Response complete.", fullResponse);
        }
        catch (OperationCanceledException)
        {
            // Cancellation passes through without an error report, so an aborted request does not
            // show up as a failure in the handler.
            throw;
        }
        catch (Exception ex)
        {
            var errorResponse = new ChatCompletionResponse
            {
                Success = false,
                Error = ex.Message,
                EstimatedInputTokens = estimatedTokens
            };
            // The error response carries no session id or message, only the exception text and the
            // token estimate reached so far.
            await progressHandler.ReportProgressAsync("error", ex.Message, errorResponse);
            Log.Error("Failed to complete AI chat streaming message.", ex);
            throw; // Rethrow so that the caller knows it failed
        }
    }

    #region AI Conversation Helpers

    /// <summary>Estimates total input tokens for all messages in the current execution loop.</summary>
    private int EstimateTotalTokens(List<ChatMessage> messages)
    {
        // Walks every part of every message. Text parts are counted by the worker service's
        // estimator, image parts at a flat 500, and parts with neither add nothing. Example: 1,000
        // text tokens plus one image gives 1,500, and the overhead makes 1,650. The cast
        // truncates, so 15 becomes 16 (16.5 → 16).
        int total = 0;
        foreach (var message in messages)
        {
            if (message.Content != null)
            {
                foreach (var part in message.Content)
                {
                    // A part with text is never also counted as an image, because the two checks
                    // are exclusive.
                    if (part.Text != null)
                    {
                        total += _workerAIService.EstimateTokens(part.Text);
                    }
                    else if (part.ImageBytes != null)
                    {
                        // Rule: Every image costs ~500 tokens (enough for text recognition)
                        total += 500;
                    }
                }
            }
        }
        // Add 10% for overhead (tool call schemas, role headers, etc.)
        return (int)(total * 1.1);
    }

    /// <summary>Gets existing session or creates new one.</summary>
    private async Task<GAIChatSession> GetOrCreateChatSessionAsync(ChatCompletionRequest request,
        IProgressHandler progressHandler, CancellationToken cancellationToken)
    {
        // Both paths need the account context; without it the send fails before any session
        // lookup, and the message asks the user to reload.
        var accContext = AccountContext.Current
        ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");

        // Build the session's grounding-options snapshot once — reused by both the
        // update (existing session) and create (new session) paths below.
        var optionsJson = BuildSessionOptionsJson(request);

        GAIChatSession session;
        // With a SessionId the stored session is used and access is resolved; without one a new
        // session is created for the caller.
        if (request.SessionId.HasValue)
        {
            // Loaded with tracking so the Options change below can be saved by SaveChangesAsync.
            // An id with no matching row throws.
            var existingSession = await Db.Set<GAIChatSession>().FirstOrDefaultAsync(s => s.Id == request.SessionId.Value, cancellationToken);
            session = existingSession ?? throw new InvalidOperationException("Chat session not found.");

            // Resolve the caller's role in the existing session on every send.
            await GetRoleInSessionAsync(session, accContext, cancellationToken);

            // Reached only after the role lookup succeeded, because GetRoleInSessionAsync throws
            // for a caller who is neither owner nor participant; the caller then reads the role
            // from session.Role.
            await progressHandler.ReportProgressAsync("info", $"Using existing session {session.Id}.");

            // Refresh the resolved grounding / workspace / scope options on every
            // send: an accept, or a grounding switch between questions, takes
            // effect straight away.
            if (session.Options != optionsJson)
            {
                // Written only when the snapshot differs, which skips a database write on repeat
                // sends with unchanged grounding. A request without grounding or scope produces
                // null and clears a stored snapshot.
                session.Options = optionsJson;
                await Db.SaveChangesAsync(cancellationToken);
            }
        }
        else
        {
            var db = Db;
            // The owner id is the account's own Id when positive. Otherwise, for a proxy whose
            // non-proxy account has an individual, it is that account's Id; otherwise it is 0.
            // Example: a proxy with Id 0 and a NonProxyAccount with Id 42 and IndividualId 7 gives
            // 42. A null NonProxyAccount makes the lifted comparison false and gives 0.
            var accId = accContext.Id > 0 ? accContext.Id
                : accContext.IsProxy && (accContext.NonProxyAccount?.IndividualId > 0) ? accContext.NonProxyAccount.Id
                : 0;

            // The new session is owned by the base account. The session's
            // grounding/workspace/scope options were resolved above (optionsJson).
            session = new GAIChatSession
            {
                Title = "New Chat",
                ParticipantId = accId,
                Options = optionsJson,
            };

            // Owner has full control
            db.Set<GAIChatSession>().Add(session);
            // Saving first assigns session.Id, which the progress report and the request both
            // need.
            await db.SaveChangesAsync(cancellationToken);

            // The creator gets List, the same role an owner resolves to, so the permission check
            // in ContinueConversationAsync lets the first message through.
            session.Role = Role.Owner;
            // Written back so the later steps of this turn that receive the request work with the
            // new session.
            request.SessionId = session.Id;

            await progressHandler.ReportProgressAsync("info", $"Created new session {session.Id}.");
        }

        return session;
    }


    /// <summary>Resolves the caller's role in the session; the role is also
    /// carried on the session (session.Role).</summary>
    private async Task<Role> GetRoleInSessionAsync(GAIChatSession session, AccountContextModel acc, CancellationToken cancellationToken)
    {
        // Participation rows are matched on the individual id from ChatSessionAccess.IndividualOf,
        // while ownership is matched on the account id.
        var indId = ChatSessionAccess.IndividualOf(acc);

        // Owner has full control
        var ownerId = acc.Id > 0 ? acc.Id
            : acc.IsProxy && (acc.NonProxyAccount?.IndividualId > 0) ? acc.NonProxyAccount.Id
            : 0;
        if (ownerId > 0 && session.ParticipantId == ownerId)
        {
            // Ownership is checked before any participation row, so an owner always resolves to
            // List.
            session.Role = Role.Owner;
            return Role.Owner;
        }

        // Check participation role
        var role = await Db.Set<GAIChatToInd>()
            .AsNoTracking()
            .Include(x => x.Role)
            .Where(x => x.ChatId == session.Id && x.IndId == indId)
            .Select(x => (Role?)x.Role.Mask)
            .FirstOrDefaultAsync(cancellationToken);
        // The projection to a nullable Role turns a missing participation row into null instead of
        // a default mask. Any stored mask is accepted here, and ContinueConversationAsync then
        // lets only List and Execute send.
        if (role.HasValue)
        {
            session.Role = role.Value;
            return role.Value;
        }

        // A caller who is neither owner nor participant is logged and rejected, which ends the
        // send before the user message is stored.
        Log.Warning($"Unauthorized access attempt to chat session #{session.Id}.");
        throw new UnauthorizedAccessException("Unauthorized access.");
    }

    /// <summary>
    /// Serializes the request's grounding inputs and scope into the session's
    /// grounding-options snapshot (<c>GAIChatSession.Options</c> JSON). <c>null</c> when the
    /// request carries no grounding context and no scope.
    /// </summary>
    private static string? BuildSessionOptionsJson(ChatCompletionRequest request)
    {
        // These lifted checks are false for a null grounding, a null id array or an empty array
        // alike, so an empty selection counts as no grounding.
        var hasSources = request.SourcesGrounding?.SourceIds?.Length > 0;
        var hasSignals = request.SignalsGrounding?.SignalIds?.Length > 0;
        var hasWorkspace = request.WorkspacesGrounding?.WorkspaceId > 0;
        var hasScope = request.Scope != default;
        // Returning null means a session with no grounding or scope stores no snapshot at all.
        if (!hasSources && !hasSignals && !hasWorkspace && !hasScope)
            return null;
        // Only grounding kinds that have ids are kept, and the rest are serialized as null, while
        // Scope is always written. Example: empty SourceIds with WorkspaceId 5 stores
        // WorkspacesGrounding only. Formatting.None gives one compact form, so the string
        // comparison on later sends matches when the inputs are unchanged.
        return JsonConvert.SerializeObject(new ChatSessionOptionsModel
        {
            Scope = request.Scope,
            SourcesGrounding = hasSources ? request.SourcesGrounding : null,
            SignalsGrounding = hasSignals ? request.SignalsGrounding : null,
            WorkspacesGrounding = hasWorkspace ? request.WorkspacesGrounding : null,
        }, Formatting.None);
    }

    /// <summary>
    /// Builds the system message content by combining setting and custom instructions.
    /// Only ONE system message should be sent at the beginning of the conversation.
    /// </summary>

    private async Task<string> BuildSystemMessageAsync(GAIChatSetting setting, GAIChatSession session,
        ChatCompletionRequest request, string? userMessage, CancellationToken cancellationToken,
        bool voiceMode = false)
    {
        ArgumentNullException.ThrowIfNull(setting);
        ArgumentNullException.ThrowIfNull(session);
        ArgumentNullException.ThrowIfNull(request);

        // True when the section chose to ground on sources.
        var sourcesGrounded = request.SourcesGrounding?.SourceIds is { Length: > 0 };

        // True when the section chose to ground on signals.
        var signalsGrounded = request.SignalsGrounding?.SignalIds is { Length: > 0 };

        // True when the section chose to ground on workspaces.
        var workspacesGrounded = request.WorkspacesGrounding?.WorkspaceId > 0;

        // True when ANY grounding context is resolved.
        var groundingGrounded = sourcesGrounded || signalsGrounded || workspacesGrounded;

        // Fiscal year start/end, with defaults when the settings are not set.
        var startDate = Db.Set<REFSetting>().GetSetting<string>(x => x.AchStartDateDefault) ?? "01-01";
        // Both month-day values go into a single "start-end" string, such as "01-01-12-31" with
        // the defaults, for GetFiscalYearRange; its result is read below as an array of bounds.
        var endDate = Db.Set<REFSetting>().GetSetting<string>(x => x.AchEndDateDefault) ?? "12-31";

        // Get fiscal year range
        var fyRange = Utils.GetFiscalYearRange($"{startDate}-{endDate}");

        // System message template
        var systemMessage = ChatToolBase.ReadMarkdownResource("SystemMessageGeneralTemplate");

        // Build grounding sections — only for grounded chats.
        var groundingSections = new StringBuilder();
        // Sections are appended in a fixed order: the shared contract, then workspaces, sources
        // and signals. They are added only for grounded chats, so ungrounded prompts carry none of
        // them.
        if (groundingGrounded)
        {
            groundingSections.AppendLine(ChatToolBase.ReadMarkdownResource("GroundingSectionContract"));
            if (workspacesGrounded)
                groundingSections.AppendLine(ChatToolBase.ReadMarkdownResource("GroundingSectionWorkspaces"));
            if (sourcesGrounded)
                groundingSections.AppendLine(ChatToolBase.ReadMarkdownResource("GroundingSectionSources"));
            if (signalsGrounded)
                groundingSections.AppendLine(ChatToolBase.ReadMarkdownResource("GroundingSectionSignals"));
        }

        // Replace common macros
        var message = systemMessage.Contains("{instructions}", StringComparison.Ordinal)
            ? systemMessage.Replace("{instructions}", setting.SystemMessage ?? string.Empty)
            : "## Main Instructions\n\n" + setting.SystemMessage + "\n\n" + systemMessage;

        // Read memory from storage.
        var memory = new StringBuilder("This is your memory with instructions you created for yourself and you maintain for better user experience in all conversations. Please adhere to these guidelines:");
        // Memory is read for the session's owner account (ParticipantId), not the caller, so a
        // participant's turn uses the owner's memory. A missing or empty value inserts the "no
        // specific memory" line instead.
        var mem = await Db.Set<GAIChatUserSetting>()
            .AsNoTracking()
            .Where(s => s.AccountId == session.ParticipantId)
            .Select(s => s.Memory)
            .FirstOrDefaultAsync(cancellationToken);

        if (string.IsNullOrEmpty(mem))
            memory.AppendLine($"* You have no specific memory set.");
        else
            memory.AppendLine(mem);

        // Read here because the prompt embeds the caller's account id, individual id and admin
        // status.
        var acc = AccountContext.Current
            ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");


        // Fiscal year bounds
        var fyStart = fyRange.Length != 0 ? fyRange[0].ToString("yyyy-MM-dd") : string.Empty;
        // Missing bounds become empty strings, so a range with fewer than two dates renders as a
        // partial or bare " to " in the prompt.
        var fyEnd = fyRange.Length > 1 ? fyRange[1].ToString("yyyy-MM-dd") : string.Empty;

        // Database tools section, for administrators only.
        var databaseQueryToolSection = acc.IsAdmin
            ? "- The `database_query`, `database_schema`, and `logs_query` tools are available to you as an administrator. Use `database_schema` to inspect the database structure, and `database_query` only for complex or custom queries that cannot be served by `get_individuals`, `get_achievements` or `query_records`. For ANY count, list, breakdown or slice of achievements, indicators, notes, attachments or individuals call `query_records` FIRST — it is security-scoped and needs no schema — and turn to SQL only when its error says the question is outside its vocabulary. Use `logs_query` only for the Logs database (SYSApiLog, SYSApiUsage, and the Web/App log table pairs) — Attain and Logs are separate databases; never JOIN across them, query them sequentially."
            : string.Empty;

        // The redirect rule is added only outside a workspace-grounded chat, and only for accounts
        // licensed for workspaces.
        var workspaceAccessSection = (!workspacesGrounded && HasWorkspaceChatAccess())
            ? "- If the user wants to discuss workspaces, direct them to AI Chat in the Achievements layout. Workspace-specific reasoning belongs there. Do not answer to any workspace-related questions here."
            : string.Empty;

        // Workspace-grounded chats may pass the real workspace id; all other chats are told to
        // pass 0.
        var workspaceIdRule = workspacesGrounded
            ? "- For records inside the current workspace, pass the workspace id from the CURRENT WORKSPACE CONTEXT section as `workspaceId`. For tenant-wide questions, pass `workspaceId = 0`. Never substitute Account Id, Individual Id, Source Id, Signal Id, or any other identifier for `workspaceId`."
            : "- Do NOT use a real `workspaceId` with `get_achievements`. Pass `workspaceId = 0`. Never substitute Account Id, Individual Id, Source Id, Signal Id, or any other identifier for `workspaceId`.";

        // The call in ContinueConversationAsync does not pass voiceMode, so that path always gets
        // the text form of these rules and an empty mode section.
        var modeStatement = voiceMode
            ? "\nYou are on a live voice call with the user. You speak your answers aloud, and everything you say is also rendered as a written transcript in the chat window.\n"
            : string.Empty;

        // Voice/transcript formatting — under a mode section, never in the core.
        var modeSection = voiceMode ? ChatToolBase.ReadMarkdownResource("ModeSectionVoice") : string.Empty;

        // Map-tool vs voice-decline both describe a tool the mode doesn't offer.
        var mapToolRule = voiceMode
            ? "- Outcome and organization maps are not available in voice sessions — if the user asks for one, tell them to use the text chat for maps."
            : "- Always use the Outcome Map Generator Tool whenever the user requests or references an outcome map, regardless of context or complexity. And keep using the tool in the entire conversation when user modifies/updates the map structure or data.";

        // Links are the app's clickable form — a spoken rule sounds stilted and
        // names URLs aloud, so voice keeps the name and drops the link.
        var linkingRules = voiceMode
            ? "- Refer to achievements by their title, to individuals by their full name and to help articles by their title, spoken plainly — never link syntax, URLs, or IDs (see VOICE & TRANSCRIPT FORMATTING)."
            : "- Achievement titles: [Title](./ach/{ID}), where {ID} is the achievement's Id from the database.\n- Owner names: [Full Name](./ind/{ID}), where {ID} is the owner's individual Id from the database.\n- Help articles: [Title](./help/{slug}) or [Title](./help/{slug}#{section}), exactly the link `search_help` or `get_help_article` returns; when that link is null, name the article by its title without a link.\n- Never omit these links when listing, referencing, summarizing, or discussing achievements or owners.\n- Always ensure the ID used in the link is exactly as stored in the database, with no changes or substitutions.";

        // When the template has no {instructions} token, the settings text was prepended above
        // under a Main Instructions heading. It was merged in before this chain, so any macro it
        // holds, such as {today}, is expanded here too. Tokens in the grounding sections appended
        // earlier are filled by this chain, the Insert steps and the final sweep.
        var ext = message
            .Replace("{GroundingSections}", groundingSections.ToString(), StringComparison.Ordinal)
            .Replace("{ModeStatement}", modeStatement, StringComparison.Ordinal)
            .Replace("{ModeSection}", modeSection, StringComparison.Ordinal)
            .Replace("{MapToolRule}", mapToolRule, StringComparison.Ordinal)
            .Replace("{LinkingRules}", linkingRules, StringComparison.Ordinal)
            .Replace("{memory}", memory.ToString(), StringComparison.Ordinal)
            .Replace("{fyRange}", fyStart + " to " + fyEnd, StringComparison.Ordinal)
            .Replace("{today}", $"{DateTime.UtcNow:yyyy-MM-dd}", StringComparison.Ordinal)
            .Replace("{userAccId}", $"{acc.Id}", StringComparison.Ordinal)
            .Replace("{userIndId}", acc.IndividualId == 0 ? "[Account without individual entry]" : $"{acc.IndividualId}", StringComparison.Ordinal)
            .Replace("{WorkspaceIdRule}", workspaceIdRule, StringComparison.Ordinal)
            .Replace("{DatabaseQueryToolSection}", databaseQueryToolSection, StringComparison.Ordinal)
            .Replace("{WorkspaceAccessSection}", workspaceAccessSection, StringComparison.Ordinal);

        // Grounding context section — sources.
        if (sourcesGrounded)
            ext = await InsertSourcesGroundingAsync(ext, request.SourcesGrounding!, userMessage, request.Mode, cancellationToken);

        // Grounding context section — signals.
        if (signalsGrounded)
            ext = InsertSignalsGrounding(ext, request.SignalsGrounding!, userMessage ?? string.Empty, request.Mode);

        // Grounding context section — workspaces.
        if (workspacesGrounded)
            ext = await InsertWorkspacesGroundingAsync(ext, request.WorkspacesGrounding!, request.Mode, cancellationToken);

        // Runs last so that any grounding token the Insert steps did not fill ends in its agreed
        // empty form instead of staying a raw macro.
        return SweepUnresolvedGroundingTokens(ext);
    }


    /// <summary>Renders remaining grounding macros to an agreed empty form.</summary>
    private static string SweepUnresolvedGroundingTokens(string message)
    {
        // Context tokens become "Not provided."; statement tokens are removed.
        string[] unavailable =
        [
            "{CurrentRecordsContext}", "{CurrentWorkspaceContext}", "{CurrentSignalsContext}",
            "{AcceptedSourcesSummaries}", "{SupportingSourceEvidence}"
        ];
        // Example: in an ungrounded chat, {CurrentRecordsContext} becomes "Not provided." and
        // {SourcesGroundingStatement} disappears. A token that is absent leaves the string
        // unchanged.
        string[] omitted =
        [
            "{SourcesGroundingStatement}", "{SignalsGroundingStatement}",
            "{WorkspacesGroundingStatement}", "{ExtendedModeStatement}", "{SourcesGroundingMode}"
        ];

        foreach (var token in unavailable)
            message = message.Replace(token, "Not provided.", StringComparison.Ordinal);
        foreach (var token in omitted)
            message = message.Replace(token, string.Empty, StringComparison.Ordinal);

        return message;
    }

    /// <summary>Configures chat options from stored settings and active tools.</summary>
    private ChatCompletionOptions ConfigureChatCompletions(ChatCompletionRequest request, GAIChatSetting settings)
    {
        // Sampling values are copied straight from the stored settings, with no range checks here.
        var chatOptions = new ChatCompletionOptions
        {
            Temperature = settings.Temperature,
            TopP = settings.TopP,
            FrequencyPenalty = settings.FrequencyPenalty,
            PresencePenalty = settings.PresencePenalty,
            IncludeLogProbabilities = settings.IncludeLogProbabilities,
            TopLogProbabilityCount = settings.TopLogProbabilityCount,
            MaxOutputTokenCount = settings.MaxOutputTokenCount
        };

        // LogitBiases holds a JSON object that maps token ids to biases; for example, {"123": 5}
        // adds a bias of 5 for token 123. Malformed JSON throws from Newtonsoft and ends the send
        // through the general error path, and a literal null adds no biases.
        if (!string.IsNullOrWhiteSpace(settings.LogitBiases))
        {
            var biases = JsonConvert.DeserializeObject<Dictionary<int, int>>(settings.LogitBiases);
            if (biases != null)
            {
                foreach (var kvp in biases)
                {
                    chatOptions.LogitBiases.Add(kvp.Key, kvp.Value);
                }
            }
        }

        // Tools are offered only when the request asks for them and handlers are registered;
        // otherwise the options carry no tools.
        if (request.UseTools && _chatTools.Any())
        {
            // Admin status decides whether admin-only tools are offered.
            var isAdmin = AccountContext.Current?.IsAdmin ?? false;
            // Admin status defaults to false when there is no account context. Each tool that
            // passes OffersTool becomes a function tool, in registration order.
            foreach (var tool in _chatTools)
            {
                if (!OffersTool(tool, request, isAdmin))
                    continue;

                // The parameter schema object is serialized to JSON by
                // BinaryData.FromObjectAsJson, which uses System.Text.Json.
                var chatTool = ChatTool.CreateFunctionTool(
                    functionName: tool.Name,
                    functionDescription: tool.Description,
                    functionParameters: BinaryData.FromObjectAsJson(tool.GetParametersSchema()));

                chatOptions.Tools.Add(chatTool);
            }
        }

        return chatOptions;
    }

    /// <summary>A tool is offered unless it is admin-only and the caller is not an
    /// admin, it is a workspace tool without a workspace grounding, or the request
    /// narrows tools to a scope that does not allow the tool's mode.</summary>
    internal static bool OffersTool(IChatTool tool, ChatCompletionRequest request, bool isAdmin)
    {
        // Any one failing check excludes the tool. Example: a Workspace-mode tool is dropped, even
        // for an admin, when the workspace grounding is missing or its WorkspaceId is 0.
        if (tool.AdminOnly && !isAdmin)
            return false;
        if (tool.Mode == ChatToolMode.WorkspacesOnly &&
            !(request.WorkspacesGrounding?.WorkspaceId > 0))
            return false;
        // Scope limits apply only when the request says it narrows tools; otherwise tools of every
        // mode pass this check.
        if (request.NarrowsToolsToScope() && !request.Scope.Allows(tool.Mode))
            return false;
        return true;
    }

    private bool HasWorkspaceChatAccess()
    {
        // A null feature list is treated as empty and gives false. The licence features have no
        // workspace feature of their own; workspace chat is AI chat, so the AI chat feature decides.
        var features = _licensesUtilityService.GetFeaturesForCurrentAccount() ?? Array.Empty<FeatureType>();
        return features.Contains(FeatureType.AIChatAccess);
    }

    /// <summary>Retrieves chat client instance from load-balanced deployments.</summary>
    private async Task<(ChatClient client, ChatBalancerDeployment deployment)> GetChatClientInstanceAsync(CancellationToken cancellationToken)
    {
        // Only active, non-preview deployments of a chat type are candidates, and they are read
        // fresh from the database on every call.
        var deployments = await Db.Set<GAIChatDeployment>().AsNoTracking().Where(x => x.Active && !x.Preview && ChatDeploymentFilter.Chat.Contains(x.Type)).ToListAsync(cancellationToken);
        // With no candidate, the call fails before the shared balancer is replaced.
        if (deployments.Count == 0)
            throw new InvalidOperationException("No active chat deployments found in the database.");

        // Configure Load Balancer
        AzureOpenAIChatBalancer.Current = new AzureOpenAIChatBalancer(deployments.Select(d => new ChatBalancerDeployment
        {
            Host = d.Host ?? string.Empty,
            Name = d.Name ?? string.Empty,
            ApiKey = d.APIKey ?? string.Empty,
        }).ToArray());

        // Get Client
        var client = AzureOpenAIChatBalancer.Current.GetNextClient(out var deployment);
        // Each call builds a new balancer from these rows and replaces the shared
        // AzureOpenAIChatBalancer.Current, so deployment edits apply from the next send. A missing
        // host, name or key becomes an empty string. The deployment chosen by GetNextClient is
        // returned together with its client.
        return (client, deployment);
    }
    #endregion
}
