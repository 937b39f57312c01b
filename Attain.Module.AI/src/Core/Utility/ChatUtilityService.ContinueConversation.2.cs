/*
 * Resolves a caller's role in a chat session, builds the session's grounding-options snapshot and
 * the system prompt, and drives the streamed model call with its tool loop.
 * BuildSystemMessageAsync fills a markdown template from settings, the caller's memory, the fiscal
 * year, the account and grounding, then hands the text to the grounding Insert steps and finally
 * to SweepUnresolvedGroundingTokens. ConfigureChatCompletions copies sampling settings and offers
 * only the tools that OffersTool admits. CallChatStreamingAsync gets a client through
 * GetChatClientInstanceAsync, which replaces the shared AzureOpenAIChatBalancer.Current. It then
 * repeats StreamOneCompletionAsync and tool execution on one message list until a turn asks for no
 * tools. GetRoleInSessionAsync writes the resolved role onto session.Role as well as returning it.
 */
using System.Text;
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Module.AI.Configuration;
using Attain.Module.AI.Contract;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Core.Tools;
using Attain.Module.AI.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using OpenAI.Chat;
using static Attain.Core.Contract.Misc.Utils;

namespace Attain.Module.AI.Core.Utility;

public partial class ChatUtilityService : AiCoreUtilityService, IChatUtilityService
{
    private async Task<Role> GetRoleInSessionAsync(GAIChatSession session, AccountContextModel acc, CancellationToken cancellationToken)
    {
        // Participation rows are keyed by individual id. The id is the account's own IndividualId
        // when positive, else a proxy's non-proxy IndividualId when positive, else 0. Example: a
        // proxy with IndividualId 0 whose NonProxyAccount has IndividualId 7 gives 7. A null
        // NonProxyAccount makes the lifted comparison false and gives 0.
        var indId = acc.IndividualId > 0 ? acc.IndividualId : (acc.IsProxy && acc.NonProxyAccount?.IndividualId > 0 ? acc.NonProxyAccount.IndividualId : 0);

        // Owner: stored in GAIChatSession separately
        if (session.ParticipantId == acc.Id)
        {
            // Ownership is matched on the account id before any participation row is read, so an
            // owner resolves to Admin even when a GAIChatToInd row also exists.
            session.Role = Role.Admin;
            return session.Role;
        }

        // Shared participants: from GAIChatToInd
        var role = await Db.Set<GAIChatToInd>().AsNoTracking()
            .Include(x => x.Role)
            .Where(x => x.ChatId == session.Id && x.IndId == indId)
            .Select(x => x.Role.Mask)
            .FirstOrDefaultAsync(cancellationToken);

        // The query projects only the role mask and takes the first matching row. With no row the
        // result is null, so a caller who is neither owner nor participant falls through to the
        // rejection below.
        if (role is not null)
        {
            session.Role = role.Value;
            return role.Value;
        }

        // On this path session.Role is not assigned and keeps whatever value it had before the
        // lookup.
        Log.Warning($"Unauthorized access attempt to chat session #{session.Id}.");
        throw new UnauthorizedAccessException("Unauthorized access.");
    }

    private static string BuildSessionOptionsJson(ChatCompletionRequest request)
    {
        // These lifted comparisons are false for a null grounding, a null id array or an empty
        // array alike, so an empty selection counts as no grounding.
        var hasSources = request.SourcesGrounding?.SourceIds?.Length > 0;
        var hasSignals = request.SignalsGrounding?.SignalIds?.Length > 0;
        var hasWorkspace = request.WorkspacesGrounding?.WorkspaceId > 0;
        // Any scope other than Analytical is worth storing by itself, so a request with no
        // grounding but a different scope still gets a snapshot.
        var hasScope = request.Scope != GroundingScope.Analytical;

        if (!hasSources && !hasSignals && !hasWorkspace && !hasScope)
        {
            // Null means no snapshot, so a plain Analytical chat with no grounding stores nothing.
            return null;
        }

        // Only grounding kinds that passed their check are kept, and the rest are written as null,
        // while Scope is always written. Example: empty SourceIds with WorkspaceId 5 stores Scope
        // and WorkspacesGrounding only.
        ChatSessionOptionsModel options = new()
        {
            Scope = request.Scope,
            SourcesGrounding = hasSources ? request.SourcesGrounding : null,
            SignalsGrounding = hasSignals ? request.SignalsGrounding : null,
            WorkspacesGrounding = hasWorkspace ? request.WorkspacesGrounding : null
        };

        // With default settings Newtonsoft writes compact JSON in the model's property order, so
        // equal inputs give equal strings.
        return JsonConvert.SerializeObject(options);
    }

    private async Task<string> BuildSystemMessageAsync(GAIChatSetting setting, GAIChatSession session,
        ChatCompletionRequest request, string userMessage, CancellationToken cancellationToken, bool voiceMode = false)
    {
        ArgumentNullException.ThrowIfNull(setting, nameof(setting));
        ArgumentNullException.ThrowIfNull(session, nameof(session));
        ArgumentNullException.ThrowIfNull(request, nameof(request));

        // The list pattern [_, ..] matches any array with at least one element, so null and empty
        // id arrays both count as ungrounded.
        var sourcesGrounded = request.SourcesGrounding?.SourceIds is [_, ..];
        var signalsGrounded = request.SignalsGrounding?.SignalIds is [_, ..];
        var workspacesGrounded = request.WorkspacesGrounding?.WorkspaceId > 0;
        var isGrounded = sourcesGrounded || signalsGrounded || workspacesGrounded;

        // Missing settings fall back to "01-01" and "12-31". The two month-day values are joined
        // into one "start-end" string for GetFiscalYearRange, which is "01-01-12-31" with the
        // defaults.
        var startDate = Db.Set<REFSetting>().GetSetting(x => x.AchStartDateDefault) ?? "01-01";
        var endDate = Db.Set<REFSetting>().GetSetting(x => x.AchEndDateDefault) ?? "12-31";
        DateTime[] fyRange = GetFiscalYearRange($"{startDate}-{endDate}");

        // The template holds the macros replaced below; a macro the template lacks is simply never
        // inserted.
        var template = ChatToolBase.ReadMarkdownResource("SystemMessageGeneralTemplate");

        StringBuilder groundingSections = new();
        // Sections go in a fixed order, each on its own line: the shared contract first, then
        // workspaces, sources and signals. An ungrounded chat gets none of them.
        if (isGrounded)
        {
            groundingSections.AppendLine(ChatToolBase.ReadMarkdownResource("GroundingSectionContract"));
            if (workspacesGrounded)
            {
                groundingSections.AppendLine(ChatToolBase.ReadMarkdownResource("GroundingSectionWorkspaces"));
            }
            if (sourcesGrounded)
            {
                groundingSections.AppendLine(ChatToolBase.ReadMarkdownResource("GroundingSectionSources"));
            }
            if (signalsGrounded)
            {
                groundingSections.AppendLine(ChatToolBase.ReadMarkdownResource("GroundingSectionSignals"));
            }
        }

        // With an {instructions} token the settings text is placed there; without one it is
        // prepended under a Main Instructions heading. Either way it joins before the replacement
        // chain, so macros inside the settings text, such as {today}, are expanded too. A null
        // SystemMessage adds nothing in either form.
        var systemMessage = template.Contains("{instructions}", StringComparison.Ordinal)
            ? template.Replace("{instructions}", setting.SystemMessage ?? string.Empty)
            : "## Main Instructions\n\n" + setting.SystemMessage + "\n\n" + template;

        // The stored memory or the no-memory line is appended right after the colon, with no line
        // break before it.
        StringBuilder memory = new("This is your memory with instructions you created for yourself and you maintain for better user experience in all conversations. Please adhere to these guidelines:");

        // A missing account context stops the build here, before the memory query and before any
        // macro that embeds the caller's ids or admin status.
        var acc = AccountContext.Current
            ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");

        // Memory is looked up by the caller's account id, not by the session's ParticipantId. In a
        // shared session, each participant's turn therefore uses that participant's own memory.
        var userReminders = await Db.Set<GAIChatUserSetting>().AsNoTracking()
            .Where(s => s.AccountId == acc.Id)
            .Select(s => s.Memory)
            .FirstOrDefaultAsync(cancellationToken);

        if (string.IsNullOrEmpty(userReminders))
        {
            memory.AppendLine("* You have no specific memory set.");
        }
        else
        {
            memory.AppendLine(userReminders);
        }

        // A missing bound becomes an empty string, so a range with only one date renders as that
        // date followed by a bare " to ".
        var fyStart = fyRange.Length != 0 ? fyRange[0].ToString("yyyy-MM-dd") : string.Empty;
        var fyEnd = fyRange.Length > 1 ? fyRange[1].ToString("yyyy-MM-dd") : string.Empty;
        // Only administrators get the database and logs tool instructions; for everyone else the
        // macro is cleared.
        var databaseQueryToolSection = acc.IsAdmin
            ? "- The `database_query`, `database_schema`, and `logs_query` tools are available to you as an administrator. Use `database_schema` to inspect the database structure, and `database_query` only for complex or custom queries that cannot be served by `get_individuals`, `get_achievements` or `query_records`. For ANY count, list, breakdown or slice of achievements, notes, attachments or individuals call `query_records` FIRST — it is security-scoped and needs no schema — and turn to SQL only when its error says the question is outside its vocabulary. Use `logs_query` only for the Logs database (SYSApiLog, SYSApiUsage, and the Web/App log table pairs) — Attain and Logs are separate databases; never JOIN across them, query them sequentially."
            : string.Empty;

        // The redirect rule appears only in chats not grounded on a workspace, and only for
        // accounts holding a workspace feature; otherwise the macro is cleared.
        var workspaceAccessSection = workspacesGrounded || !HasWorkspaceChatAccess()
            ? string.Empty
            : "- If the user wants to discuss workspaces, direct them to AI Chat in the Achievements layout. Workspace-specific reasoning belongs there. Do not answer to any workspace-related questions here.";

        // Workspace-grounded chats may pass the real workspace id; all other chats are told to
        // pass 0.
        var workspaceIdRule = workspacesGrounded
            ? "- For records inside the current workspace, pass the workspace id from the CURRENT WORKSPACE CONTEXT section as `workspaceId`. For tenant-wide questions, pass `workspaceId = 0`. Never substitute Account Id, Individual Id, Source Id, Signal Id, or any other identifier for `workspaceId`."
            : "- Do NOT use a real `workspaceId` with `get_achievements`. Pass `workspaceId = 0`. Never substitute Account Id, Individual Id, Source Id, Signal Id, or any other identifier for `workspaceId`.";

        // Voice sessions add their own mode statement and mode section.
        var modeStatement = voiceMode
            ? "\nYou are on a live voice call with the user. You speak your answers aloud, and everything you say is also rendered as a written transcript in the chat window.\n"
            : string.Empty;
        var modeSection = voiceMode
            ? ChatToolBase.ReadMarkdownResource("ModeSectionVoice")
            : string.Empty;
        var mapToolRule = voiceMode
            ? "- Outcome and organization maps are not available in voice sessions — if the user asks for one, tell them to use the text chat for maps."
            : "- Always use the Outcome Map Generator Tool whenever the user requests or references an outcome map, regardless of context or complexity. And keep using the tool in the entire conversation when user modifies/updates the map structure or data.";
        var linkingRules = voiceMode
            ? "- Refer to achievements by their title and to individuals by their full name, spoken plainly — never link syntax, URLs, or IDs (see VOICE & TRANSCRIPT FORMATTING)."
            : "- Achievement titles: [Title](./ach/{ID}), where {ID} is the achievement's Id from the database.\n- Owner names: [Full Name](./ind/{ID}), where {ID} is the owner's individual Id from the database.\n- Never omit these links when listing, referencing, summarizing, or discussing achievements or owners.\n- Always ensure the ID used in the link is exactly as stored in the database, with no changes or substitutions.";
        // Replacements run in this order over the growing string. A macro inside text inserted by
        // an earlier step is expanded by a later one, but not the reverse. {today} uses the UTC
        // date.
        systemMessage = systemMessage
            .Replace("{GroundingSections}", groundingSections.ToString(), StringComparison.Ordinal)
            .Replace("{ModeStatement}", modeStatement, StringComparison.Ordinal)
            .Replace("{ModeSection}", modeSection, StringComparison.Ordinal)
            .Replace("{MapToolRule}", mapToolRule, StringComparison.Ordinal)
            .Replace("{LinkingRules}", linkingRules, StringComparison.Ordinal)
            .Replace("{memory}", memory.ToString(), StringComparison.Ordinal)
            .Replace("{fyRange}", $"{fyStart} to {fyEnd}", StringComparison.Ordinal)
            .Replace("{today}", $"{DateTime.UtcNow:yyyy-MM-dd}", StringComparison.Ordinal)
            .Replace("{userAccId}", $"{acc.Id}", StringComparison.Ordinal)
            .Replace("{userIndId}", (acc.IndividualId == 0 ? "[Account without individual entry]" : acc.IndividualId.ToString()))
            .Replace("{WorkspaceIdRule}", workspaceIdRule, StringComparison.Ordinal)
            .Replace("{DatabaseQueryToolSection}", databaseQueryToolSection, StringComparison.Ordinal)
            .Replace("{WorkspaceAccessSection}", workspaceAccessSection, StringComparison.Ordinal);

        // Grounding data is inserted after the chain, and each step receives the request's Mode.
        // Sources receive the user message as given, which may be null. Signals receive it with
        // null turned into an empty string, and workspaces do not take it.
        if (sourcesGrounded)
        {
            systemMessage = await InsertSourcesGroundingAsync(systemMessage, request.SourcesGrounding, userMessage, request.Mode, cancellationToken);
        }

        if (signalsGrounded)
        {
            systemMessage = InsertSignalsGrounding(systemMessage, request.SignalsGrounding, userMessage ?? string.Empty, request.Mode);
        }

        if (workspacesGrounded)
        {
            systemMessage = await InsertWorkspacesGroundingAsync(systemMessage, request.WorkspacesGrounding, request.Mode, cancellationToken);
        }

        // Runs last, so any grounding token the Insert steps left unfilled ends in its agreed form
        // instead of reaching the model raw.
        return SweepUnresolvedGroundingTokens(systemMessage);
    }

    /// <summary>
    /// Last-line guarantee that no raw grounding token reaches the model.
    /// Data tokens degrade to an explicit marker; statement tokens degrade to empty
    /// (a missing statement is safer than a leaked "{SourcesGroundingStatement}").
    /// </summary>
    private static string SweepUnresolvedGroundingTokens(string message)
    {
        string[] dataTokens =
        [
            "{CurrentRecordsContext}",
            "{CurrentWorkspaceContext}",
            "{CurrentSignalsContext}",
            "{AcceptedSourcesSummaries}",
            "{SupportingSourceEvidence}"
        ];
        // Example: in an ungrounded chat, {CurrentRecordsContext} becomes "Not provided." and
        // {SourcesGroundingStatement} disappears. A token that is absent leaves the string
        // unchanged.
        foreach (var token in dataTokens)
        {
            message = message.Replace(token, "Not provided.", StringComparison.Ordinal);
        }

        string[] statementTokens =
        [
            "{SourcesGroundingStatement}",
            "{SignalsGroundingStatement}",
            "{WorkspacesGroundingStatement}",
            "{ExtendedModeStatement}",
            "{SourcesGroundingMode}"
        ];
        foreach (var token in statementTokens)
        {
            message = message.Replace(token, string.Empty, StringComparison.Ordinal);
        }

        return message;
    }

    private ChatCompletionOptions ConfigureChatCompletions(ChatCompletionRequest request, GAIChatSetting settings)
    {
        // Sampling values are copied straight from the stored settings, with no range checks here.
        ChatCompletionOptions chatCompletionOptions = new()
        {
            Temperature = settings.Temperature,
            TopP = settings.TopP,
            FrequencyPenalty = settings.FrequencyPenalty,
            PresencePenalty = settings.PresencePenalty,
            IncludeLogProbabilities = settings.IncludeLogProbabilities,
            TopLogProbabilityCount = settings.TopLogProbabilityCount,
            MaxOutputTokenCount = settings.MaxOutputTokenCount,
        };

        // LogitBiases holds a JSON object that maps token ids to biases; for example, {"123": 5}
        // adds a bias of 5 for token 123. Malformed JSON throws from Newtonsoft, and a literal
        // null adds no biases.
        if (!string.IsNullOrWhiteSpace(settings.LogitBiases))
        {
            var logitBiases = JsonConvert.DeserializeObject<Dictionary<int, int>>(settings.LogitBiases);
            if (logitBiases is not null)
            {
                foreach (var logitBias in logitBiases)
                {
                    chatCompletionOptions.LogitBiases.Add(logitBias.Key, logitBias.Value);
                }
            }
        }

        // Tools are offered only when the request asks for them and at least one is registered;
        // otherwise the options carry none. Without an account context, admin status defaults to
        // false.
        if (request.UseTools && _chatTools.Any())
        {
            // Resolved once, not per tool.
            var isAdmin = AccountContext.Current?.IsAdmin ?? false;
            foreach (var tool in _chatTools)
            {
                if (!OffersTool(tool, request, isAdmin))
                {
                    continue;
                }

                // Each admitted tool becomes a function tool in registration order. Its parameter
                // schema object is serialized by BinaryData.FromObjectAsJson, which uses
                // System.Text.Json.
                var chatTool = ChatTool.CreateFunctionTool(tool.Name, tool.Description,
                    BinaryData.FromObjectAsJson(tool.GetParametersSchema()));
                chatCompletionOptions.Tools.Add(chatTool);
            }
        }

        return chatCompletionOptions;
    }

    /// <summary>
    /// Whether a tool is offered to the model for this request. AdminOnly tools
    /// (raw database access) are withheld from non-administrators. GroundedContext
    /// tools are withheld from tenant-wide chats — their reads are bound to one
    /// workspace, so without a workspace grounding they answer the wrong question.
    /// </summary>
    internal static bool OffersTool(IChatTool tool, ChatCompletionRequest request, bool isAdmin)
    {
        if (tool.AdminOnly && !isAdmin)
        {
            return false;
        }
        // Example: a GroundedContext tool is dropped, even for an admin, when the workspace
        // grounding is missing or its WorkspaceId is 0, because "is not > 0" also matches null.
        if (tool.Mode == ChatToolMode.GroundedContext
            && request.WorkspacesGrounding?.WorkspaceId is not > 0)
        {
            return false;
        }

        // Scope limits apply only when the request narrows tools; otherwise tools of every mode
        // pass this check.
        if (request.NarrowsToolsToScope() && !request.Scope.Allows(tool.Mode))
        {
            return false;
        }

        return true;
    }

    private bool HasWorkspaceChatAccess()
    {
        // A null feature list is treated as empty and gives false. Either of the two workspace
        // features is enough.
        var features = _licensesUtilityService.GetFeaturesForCurrentAccount()
            ?? [];
        return features.Contains(FeatureType.Workspaces_Workspace)
            || features.Contains(FeatureType.Workspaces_Chat);
    }

    private async Task<(ChatClient ChatClient, ChatBalancerDeployment Deployment)> GetChatClientInstanceAsync(CancellationToken cancellationToken)
    {
        // Only active, non-preview deployments of a chat type are candidates, and they are read
        // fresh from the database on every call.
        var chatDeployments = await Db.Set<GAIChatDeployment>().AsNoTracking()
            .Where(x => x.Active && !x.Preview && DeploymentTypeGroups.Chat.Contains(x.Type))
            .ToListAsync(cancellationToken);

        // With no candidate, the call fails before the shared balancer is replaced.
        if (chatDeployments.Count == 0)
        {
            throw new InvalidOperationException("No active chat deployments found in the database.");
        }

        // Each call builds a new balancer from these rows and replaces the static
        // AzureOpenAIChatBalancer.Current, so deployment edits apply from the next call. A missing
        // host, name or key becomes an empty string.
        AzureOpenAIChatBalancer.Current = new AzureOpenAIChatBalancer(
            chatDeployments.Select(d => new ChatBalancerDeployment
            {
                Host = d.Host ?? string.Empty,
                Name = d.Name ?? string.Empty,
                ApiKey = d.APIKey ?? string.Empty
            }).ToArray());

        var chatClient = AzureOpenAIChatBalancer.Current.GetNextClient(out var selectedDeployment);
        return (chatClient, selectedDeployment);
    }

    private async Task<ChatExecutionResult> CallChatStreamingAsync(
        List<ChatMessage> messages,
        ChatCompletionOptions chatCompletionOptions,
        ChatCompletionRequest request,
        IProgressHandler progressHandler,
        CancellationToken cancellationToken)
    {
        // One client is chosen per call and reused for every turn below. Turns are capped at ten,
        // so a model that keeps requesting tools stops after the tenth turn, and the text gathered
        // so far is returned.
        var (chatClient, deployment) = await GetChatClientInstanceAsync(cancellationToken);
        List<ChatToolCallModel> allToolCalls = [];
        StringBuilder assistantContent = new();
        const int maxIterations = 10;
        var iteration = 0;

        while (iteration < maxIterations)
        {
            iteration++;

            var turnResult = await StreamOneCompletionAsync(chatClient, messages, chatCompletionOptions, progressHandler, cancellationToken);

            // Text from every turn is concatenated, including text streamed alongside tool calls.
            if (!string.IsNullOrEmpty(turnResult.Content))
            {
                assistantContent.Append(turnResult.Content);
            }

            // A null or empty tool call list ends the loop; this is the normal exit once the model
            // answers without tools.
            if (turnResult.ToolCalls is not { Count: > 0 })
            {
                break;
            }

            // The assistant's tool calls enter the history before their results, the order the
            // chat API needs on the next turn. This entry carries only the calls, not text
            // streamed in the same turn.
            messages.Add(ChatMessage.CreateAssistantMessage(turnResult.ToolCalls));

            foreach (var toolCall in turnResult.ToolCalls)
            {
                // Calls run one after another in index order. Each receives the shared message
                // list and the list of collected calls.
                await ExecuteToolCallAsync(toolCall, request, progressHandler, allToolCalls, messages, cancellationToken);
            }
        }

        // Only a positive session id triggers the title step. The session is loaded with tracking,
        // so a title written by ChatSessionTitle.TryApply can be saved; nothing is saved when it
        // returns false.
        if (request.SessionId is > 0)
        {
            var session = await Db.Set<GAIChatSession>().FirstOrDefaultAsync(s => s.Id == request.SessionId.Value, cancellationToken);
            if (ChatSessionTitle.TryApply(session, request.Message))
            {
                await Db.SaveChangesAsync(cancellationToken);
            }
        }

        // DeploymentName falls back to an empty string when no deployment was returned.
        return new ChatExecutionResult
        {
            AssistantContent = assistantContent.ToString(),
            ToolCalls = allToolCalls,
            DeploymentName = deployment?.Name ?? string.Empty
        };
    }

    private async Task<StreamingTurnResult> StreamOneCompletionAsync(
        ChatClient chatClient,
        List<ChatMessage> messages,
        ChatCompletionOptions options,
        IProgressHandler progressHandler,
        CancellationToken cancellationToken)
    {
        // Each non-empty text part is appended here and also forwarded at once as a "token"
        // progress report.
        StringBuilder content = new();
        Dictionary<int, StreamingToolCallBuilder> toolCallBuilders = [];

        ChatFinishReason? finishReason = null;

        await foreach (var update in chatClient.CompleteChatStreamingAsync(messages, options, cancellationToken))
        {
            if (update.ContentUpdate is not null)
            {
                foreach (var part in update.ContentUpdate)
                {
                    if (!string.IsNullOrEmpty(part.Text))
                    {
                        content.Append(part.Text);
                        await progressHandler.ReportProgressAsync("token", part.Text);
                    }
                }
            }

            if (update.ToolCallUpdates is not null)
            {
                foreach (var updatingToolCall in update.ToolCallUpdates)
                {
                    // Tool call fragments arrive keyed by Index, and the first fragment for an
                    // index creates its builder. An id or name is kept when non-empty, and
                    // argument fragments are appended in arrival order. Example: fragments {"a":
                    // and 1} for index 0 join into {"a":1}.
                    if (!toolCallBuilders.TryGetValue(updatingToolCall.Index, out var builder))
                    {
                        builder = new StreamingToolCallBuilder();
                        toolCallBuilders[updatingToolCall.Index] = builder;
                    }

                    if (!string.IsNullOrEmpty(updatingToolCall.ToolCallId))
                    {
                        builder.Id = updatingToolCall.ToolCallId;
                    }

                    if (!string.IsNullOrEmpty(updatingToolCall.FunctionName))
                    {
                        builder.FunctionName = updatingToolCall.FunctionName;
                    }

                    if (updatingToolCall.FunctionArgumentsUpdate is not null)
                    {
                        builder.Arguments.Append(updatingToolCall.FunctionArgumentsUpdate);
                    }
                }
            }

            // The last finish reason reported in the stream is the one kept.
            if (update.FinishReason.HasValue)
            {
                finishReason = update.FinishReason.Value;
            }
        }

        // Null, not an empty list, means the turn requested no tools. Calls are ordered by index,
        // and a missing id or name becomes an empty string.
        List<ChatToolCall>? toolCalls = null;
        if (toolCallBuilders.Count > 0)
        {
            toolCalls = toolCallBuilders
                .OrderBy(kvp => kvp.Key)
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

    internal static void SetToolContext(IChatTool tool, ChatCompletionRequest request)
    {
        // The session id and the source id array are passed as they are, while both attachment id
        // collections are copied into new arrays.
        tool.SessionId = request.SessionId;
        tool.GroundingSourceIds = request.SourcesGrounding?.SourceIds;
        tool.GroundingChatAttachmentIds = request.ChatAttachmentIds?.ToArray();
        tool.GroundingAttainAttachmentIds = request.AttainAttachmentIds?.ToArray();
        // A workspace id is passed only when positive; a null grounding or an id of 0 gives null.
        tool.GroundingWorkspaceId = request.WorkspacesGrounding?.WorkspaceId is > 0
            ? request.WorkspacesGrounding.WorkspaceId
            : null;

        // Client-reported toggle. Fails open — only an explicit false suppresses.
        tool.GeneralKnowledgeAllowed = request.UiContext?.GeneralAi ?? true;
    }
}
