using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Contract.Models;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Converters.E2M;
using Attain.Module.AI.Core.Tools;
using Attain.Module.AI.Core.Utility;
using Attain.Module.AI.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Attain.Module.AI.Configuration;

/// <summary>
/// Holds one control-plane WebSocket per live WebRTC call: attaches to
/// <c>wss://{host}/openai/v1/realtime?call_id=…</c>, executes the model's tool calls, runs them
/// through the same <see cref="IChatTool"/> registry the chat surface uses, returns the results
/// via <c>function_call_output</c> + <c>response.create</c>, and records token usage on each
/// completed response.
/// </summary>
/// <remarks>
/// The attached pump builds its own <see cref="IServiceScope"/> and resolves
/// <see cref="IAccountContextService"/> explicitly: this is an out-of-band singleton, not an HTTP
/// request, so relying on the request-pipeline wiring would silently no-op tool access control.
/// </remarks>
[Export(typeof(IRealtimeSessionMonitor), DependencyScope.Singleton)]
public class RealtimeSessionMonitor : IRealtimeSessionMonitor, IDisposable
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IRealtimeSessionEventHub _eventHub;

    internal const string UiContextUpdateIntro =
        "UI context update — the user's context has changed during this call. This REPLACES every earlier UI context in this conversation, " +
        "including the one in your instructions: anything mentioned there but not restated below is no longer in view or was excluded from " +
        "your context by the user — do not claim to still see it.";

    internal const string UiContextClearedNote =
        "## Current UI Context\n\nUI context update — the user has navigated away from the previously described context; nothing specific is in view now. " +
        "This supersedes any earlier UI context in this conversation, including the one in your instructions.\n- General knowledge: ON";

    public const string UiContextToolName = "get_ui_context";

    internal const string UiContextToolIntro =
        "Current as of this tool call, and COMPLETE: it describes what the user is looking at in the Attain application right now, and which " +
        "context the user has enabled for you. Anything mentioned earlier in this conversation but not listed here is no longer in view or was " +
        "excluded from your context by the user.";

    internal const string UiContextToolEmptyOutput =
        "No UI context is currently reported for this call — either the user's client does not send it, or nothing specific is in view. " +
        "Ask the user what they are looking at rather than assuming.\n- General knowledge: ON";

    private readonly ConcurrentDictionary<string, PumpRegistration> _pumps = new();

    /// <summary>Tool names that expose server internals; offered only to admins, like the chat surface.</summary>
    public static readonly string[] AdminToolNames = ["database_query", "database_schema", "logs_query"];

    public RealtimeSessionMonitor(IServiceScopeFactory scopeFactory, IRealtimeSessionEventHub eventHub)
    {
        _scopeFactory = scopeFactory;
        _eventHub = eventHub;
    }

    /// <summary>Number of calls with an attached control pump.</summary>
    public int ActiveCount => _pumps.Count;

    /// <summary>True while a monitor runs for the call.</summary>
    public bool IsAttached(string callId) => callId != null && _pumps.ContainsKey(callId);

    /// <summary>
    /// Filters the registered tool set for a realtime call: available in realtime and within the
    /// caller's rights. Public for testability.
    /// </summary>
    public static IChatTool[] FilterRealtimeTools(IEnumerable<IChatTool> tools, bool isAdmin) =>
        tools.Where(t => t.AvailableInRealtime && (isAdmin || !AdminToolNames.Contains(t.Name))).ToArray();

    /// <inheritdoc />
    public void Attach(GAIChatDeployment deployment, string callId, int sessionId, AccountContextModel accountContext,
        RealtimeSessionTuningModel? tuning = null, bool manualResponseCreation = false,
        UiContextModel? uiContext = null, int[]? groundingSourceIds = null)
    {
        CancellationTokenSource cts = new();
        PumpRegistration registration = new()
        {
            Cts = cts,
            ManualResponseCreation = manualResponseCreation,
            SessionId = sessionId,
            Effective = new RealtimeSessionTuningModel
            {
                Threshold = tuning?.Threshold,
                SilenceDurationMs = tuning?.SilenceDurationMs,
                PrefixPaddingMs = tuning?.PrefixPaddingMs,
                InterruptResponse = tuning?.InterruptResponse,
                NoiseReduction = tuning?.NoiseReduction,
                AnnounceAttachments = tuning?.AnnounceAttachments
            },
            UiContext = uiContext,
            GroundingSourceIds = groundingSourceIds
        };

        if (!_pumps.TryAdd(callId, registration))
        {
            cts.Dispose();
            return;
        }

        _ = Task.Run(() => PumpAsync(deployment, callId, sessionId, accountContext, registration, cts.Token));
    }

    /// <summary>
    /// Remembers the overrides and queues a <c>session.update</c> for the live call. Merge semantics, and the
    /// whole turn-detection object is re-sent because the service may replace it wholesale rather than merging
    /// key by key. False when no pump knows the call.
    /// </summary>
    public bool TryUpdateSession(string callId, RealtimeSessionTuningModel tuning)
    {
        if (!_pumps.TryGetValue(callId, out PumpRegistration? registration))
        {
            return false;
        }

        RealtimeSessionTuningModel effective = registration.Effective;
        lock (effective)
        {
            if (tuning.Threshold is not null)
            {
                effective.Threshold = tuning.Threshold;
            }

            if (tuning.SilenceDurationMs is not null)
            {
                effective.SilenceDurationMs = tuning.SilenceDurationMs;
            }

            if (tuning.PrefixPaddingMs is not null)
            {
                effective.PrefixPaddingMs = tuning.PrefixPaddingMs;
            }

            if (tuning.InterruptResponse is not null)
            {
                effective.InterruptResponse = tuning.InterruptResponse;
            }

            if (tuning.NoiseReduction is not null)
            {
                effective.NoiseReduction = tuning.NoiseReduction;
            }

            if (tuning.AnnounceAttachments is not null)
            {
                effective.AnnounceAttachments = tuning.AnnounceAttachments;
            }

            return registration.Outbound.Writer.TryWrite(BuildSessionUpdate(effective, registration.ManualResponseCreation));
        }
    }

    /// <summary>
    /// The event the service merges over the call's VAD configuration. Only set fields are included; everything
    /// else keeps its current value. Public for testability.
    /// </summary>
    internal static object BuildSessionUpdate(RealtimeSessionTuningModel tuning, bool manualResponseCreation)
    {
        Dictionary<string, object?> turnDetection = new()
        {
            ["type"] = "server_vad"
        };
        if (tuning.Threshold is { } threshold)
        {
            turnDetection["threshold"] = threshold;
        }

        if (tuning.SilenceDurationMs is { } silence)
        {
            turnDetection["silence_duration_ms"] = silence;
        }

        if (tuning.PrefixPaddingMs is { } prefix)
        {
            turnDetection["prefix_padding_ms"] = prefix;
        }

        if (tuning.InterruptResponse is { } interrupt)
        {
            turnDetection["interrupt_response"] = interrupt;
        }

        // Re-stated, never defaulted: when it moves to manual, the transcript path decides whether and when to speak
        // and `tuning` would otherwise overwrite its receipt. `manualResponseCreation` is the immutable session
        // mode, so every later merge keeps asserting it even when the request omits it.
        if (manualResponseCreation)
        {
            turnDetection["create_response"] = false;
        }

        Dictionary<string, object?> session = new()
        {
            ["turn_detection"] = turnDetection
        };

        // Read noise reduction out of the same merge so it does not have to be a second call.
        if (!string.IsNullOrWhiteSpace(tuning.NoiseReduction))
        {
            session["noise_reduction"] = tuning.NoiseReduction == "off" ? null : new { type = tuning.NoiseReduction };
        }

        return new
        {
            type = "session.update",
            session = new
            {
                type = "realtime",
                audio = new { input = session }
            }
        };
    }

    /// <summary>
    /// Replaces the call's UI description and, when given, the sources grounding the retrieval tools, then queues a system
    /// conversation item that tells the model about the new context (or that it was cleared). Nothing is queued when there
    /// was no context before and there is none now. False when no pump knows the call.
    /// </summary>
    public bool TryUpdateUiContext(string callId, UiContextModel? context, int[]? groundingSourceIds)
    {
        if (!_pumps.TryGetValue(callId, out PumpRegistration? registration))
        {
            return false;
        }

        bool hadContext = registration.UiContext is not null;
        registration.UiContext = context;
        if (groundingSourceIds is not null)
        {
            registration.GroundingSourceIds = groundingSourceIds;
        }

        string? note = UiContextComposer.BuildNote(context, UiContextUpdateIntro);
        return note is null && !hadContext ? true : registration.Outbound.Writer.TryWrite(BuildUiContextUpdateItem(note ?? UiContextClearedNote));
    }

    /// <summary>
    /// The frame the control pump sends when its call's context changes — a system conversation item, distinct from the
    /// user/assistant <c>message.final</c> events. Public for testability.
    /// </summary>
    internal static object BuildUiContextUpdateItem(string note) => new
    {
        type = "conversation.item.create",
        item = new
        {
            type = "message",
            role = "system",
            content = new[] { new { type = "input_text", text = note } }
        }
    };

    /// <summary>
    /// Tells the model, on every attached call of the session, that a file was just shared — it cannot detect client upload
    /// events, because this service is not party to them. <see cref="AttachmentAnnouncementPhase"/> decides the wording: being read,
    /// ready, or not.
    /// </summary>
    public bool TryAnnounceAttachment(int sessionId, int attachmentId, string? fileName, AttachmentAnnouncementPhase phase)
    {
        bool delivered = false;
        foreach (PumpRegistration registration in _pumps.Values)
        {
            if (registration.SessionId != sessionId)
            {
                continue;
            }

            delivered |= registration.Outbound.Writer.TryWrite(BuildAttachmentAnnouncementItem(attachmentId, fileName, phase));
            bool announceResponse;
            lock (registration.Effective)
            {
                announceResponse = registration.Effective.AnnounceAttachments == true;
            }

            // "A brief verbal acknowledgement on upload" — the item alone does not produce one, because nothing in the
            // conversation is addressed to speaking yet. The response therefore asks for exactly one sentence, and is
            // only sent at the upload phase: the readiness response would tell the model about a file it never said
            // a word about. Off by default, because it is the first thing the model says unprompted.
            if (phase == AttachmentAnnouncementPhase.Uploaded && announceResponse)
            {
                registration.Outbound.Writer.TryWrite(BuildAttachmentAcknowledgementResponse(fileName));
            }
        }

        return delivered;
    }

    /// <summary>
    /// The <c>response.create</c> behind the acknowledgement, pinned to one sentence so it reads as an acknowledgement
    /// and not an answer. Public for testability.
    /// </summary>
    internal static object BuildAttachmentAcknowledgementResponse(string? fileName) => new
    {
        type = "response.create",
        response = new
        {
            instructions = "The user just shared the file \"" + (fileName ?? "(unnamed)") +
                           "\". In ONE short sentence, tell them you received it and are reading it now, then stop. Do not describe or guess its contents."
        }
    };

    /// <summary>
    /// The note the model is given about an upload, by phase. The wording matters: a model told only "a file was shared" with a failed one
    /// will report success, so the failure case is spelled out, and the unreadable case names the formats that do work.
    /// </summary>
    internal static object BuildAttachmentAnnouncementItem(int attachmentId, string? fileName, AttachmentAnnouncementPhase phase)
    {
        string name = fileName ?? "(unnamed)";
        string note = phase switch
        {
            AttachmentAnnouncementPhase.Uploaded =>
                $"The user just shared the file \"{name}\" into this conversation (attachment id {attachmentId}). " +
                "It is still being read and is NOT readable yet — search_in_attachment will not find its content until you are told it is ready. " +
                "If the user asks about it before then, say you are still reading it and will have it in a moment; do not guess its contents. " +
                "Do not comment on the upload unless the user brings it up.",
            AttachmentAnnouncementPhase.Ready =>
                $"The file \"{name}\" (attachment id {attachmentId}) is now fully read and readable. " +
                "When it becomes relevant, read it with the search_in_attachment tool rather than guessing its contents. " +
                "Do not comment on this unless the user brings the file up.",
            _ =>
                $"The file \"{name}\" (attachment id {attachmentId}) could not be read, so its content is not available to you. " +
                "If the user asks about it, say so plainly and suggest sharing it in another format (PDF, Excel, or plain text). " +
                "Do not comment on this unless the user brings the file up."
        };
        return BuildUiContextUpdateItem(note);
    }

    /// <summary>
    /// The realtime API's schema for the context-read function tool. Registered for every call, not only those carrying a context
    /// — the frontend may send context later in the session, and the model must already know the tool exists.
    /// </summary>
    /// <remarks>
    /// <para>Public for testability.</para>
    /// <para>
    /// The description is instruction text, not documentation: it is what persuades the model to call this tool at all, so it
    /// names the phrases by which the user refers to their screen.
    /// </para>
    /// </remarks>
    public static object BuildUiContextToolSchema() => new
    {
        type = "function",
        name = UiContextToolName,
        description =
            "Reads what the user is currently looking at in the Attain application: the active view and layout, the items visible " +
            "in it, the focused item's open detail, any panel open on top of that, and the sources and attachments the user has " +
            "checked in the Context panel for grounding. Call it when the user says \"this\", \"here\", refers to a selected source " +
            "or attachment, or otherwise refers to their screen and you are not certain the last reported context is still current.",
        parameters = new
        {
            type = "object",
            properties = new { },
            required = Array.Empty<string>()
        }
    };

    /// <inheritdoc />
    public void Detach(string callId)
    {
        if (_pumps.TryRemove(callId, out PumpRegistration? registration))
        {
            registration.Outbound.Writer.TryComplete();
            registration.Cts.Cancel();
            registration.Cts.Dispose();
        }
    }

    /// <summary>
    /// One registered call. <see cref="UiContext"/> and <see cref="GroundingSourceIds"/> are the most recently supplied
    /// values, and the tool-dispatch code reads them before each tool execution, so a retrieval tool always searches the
    /// sources currently checked and the context tool always reports the current view. Both are swapped, never mutated.
    /// </summary>
    private sealed class PumpRegistration
    {
        private UiContextModel? _uiContext;
        private int[]? _groundingSourceIds;

        public required CancellationTokenSource Cts { get; init; }
        public Channel<object> Outbound { get; } = Channel.CreateUnbounded<object>(new UnboundedChannelOptions { SingleReader = true });

        /// <summary>True when the session runs with <c>manual</c> response creation; passed to the pump, not mutated.</summary>
        public required bool ManualResponseCreation { get; init; }

        public required int SessionId { get; init; }

        /// <summary>
        /// Session-level overrides only; fields left null are not overridden and the authored defaults govern.
        /// </summary>
        public required RealtimeSessionTuningModel Effective { get; init; }

        /// <summary>The current "what the user is looking at" model, or <c>null</c> when none was ever sent or it was cleared.</summary>
        public UiContextModel? UiContext
        {
            get => Volatile.Read(ref _uiContext);
            set => Volatile.Write(ref _uiContext, value);
        }

        /// <summary>The grounding a context-scoped retrieval tool searches, or <c>null</c> when none was supplied.</summary>
        public int[]? GroundingSourceIds
        {
            get => Volatile.Read(ref _groundingSourceIds);
            set => Volatile.Write(ref _groundingSourceIds, value);
        }
    }

    /// <summary>Per-call transcript state: the messages currently receiving user and assistant text.</summary>
    private sealed class PumpState
    {
        public bool ManualResponseCreation { get; init; }
        public int? CarrierMessageId { get; set; }
        public int? UserMessageId { get; set; }
    }

    private async Task PumpAsync(GAIChatDeployment deployment, string callId, int sessionId,
        AccountContextModel accountContext, PumpRegistration registration, CancellationToken cancellationToken)
    {
        using IServiceScope scope = _scopeFactory.CreateScope();
        Sfx.SetResolver(scope.ServiceProvider);

        ILog log = scope.ServiceProvider.GetRequiredService<ILog>();
        IDbContextFactory<AiAttainDbContext> dbFactory = scope.ServiceProvider.GetRequiredService<IDbContextFactory<AiAttainDbContext>>();

        // This singleton is not in an HTTP request pipeline, so tool access control must be fed explicitly.
        scope.ServiceProvider.GetRequiredService<IAccountContextService>().Set(accountContext);

        IChatTool[] tools = FilterRealtimeTools(scope.ServiceProvider.GetServices<IChatTool>(), accountContext.IsAdmin);
        // Only the starting grounding: before each execution the registration's live values are applied.
        int[]? groundingSourceIds = null;
        int? groundingWorkspaceId = null;

        // The session's persisted grounding filters the shared retrieval tools, and the call's session id pins their
        // attachment lookups to this session.
        try
        {
            await using (AiAttainDbContext db = await dbFactory.CreateDbContextAsync())
            {
                string? optionsJson = await db.Set<GAIChatSession>().AsNoTracking().Where(s => s.Id == sessionId).Select(s => s.Options).FirstOrDefaultAsync();
                if (!string.IsNullOrEmpty(optionsJson))
                {
                    ChatSessionOptionsModel? options = JsonConvert.DeserializeObject<ChatSessionOptionsModel>(optionsJson);
                    groundingSourceIds = options?.SourcesGrounding?.SourceIds is { Length: > 0 } ids ? options.SourcesGrounding.SourceIds : null;
                    groundingWorkspaceId = options?.WorkspacesGrounding?.WorkspaceId is > 0 ? options.WorkspacesGrounding.WorkspaceId : null;
                }
            }
        }
        catch (Exception ex)
        {
            log.Warning($"[realtime:{callId}] control WS pump failed: {ex.Message}");
            _eventHub.Publish(sessionId, "session.state", new { state = "ended", callId });
            Detach(callId);
            return;
        }

        foreach (IChatTool tool in tools)
        {
            tool.SessionId = sessionId;
            tool.GroundingSourceIds = groundingSourceIds;
            tool.GroundingWorkspaceId = groundingWorkspaceId;
        }

        PumpState state = new()
        {
            ManualResponseCreation = registration.ManualResponseCreation
        };

        try
        {
            string host = new Uri(deployment.Host).Host;
            using ClientWebSocket ws = new();
            ws.Options.SetRequestHeader("api-key", deployment.APIKey);

            await ws.ConnectAsync(new Uri($"wss://{host}/openai/v1/realtime?call_id={callId}"), cancellationToken);
            log.Info($"[realtime:{callId}] control WS attached.");
            _eventHub.Publish(sessionId, "session.state", new { state = "live", callId });

            using CancellationTokenSource sendCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            Task drainTask = DrainOutboundAsync(log, ws, registration, callId, sendCts.Token);

            byte[] buffer = new byte[65536];
            StringBuilder message = new();
            Decoder decoder = Encoding.UTF8.GetDecoder();
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];

            try
            {
                while (ws.State == WebSocketState.Open && !cancellationToken.IsCancellationRequested)
                {
                    WebSocketReceiveResult result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), cancellationToken);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        log.Info($"[realtime:{callId}] control WS closed by server: {ws.CloseStatus} {ws.CloseStatusDescription}");
                        break;
                    }

                    int charCount = decoder.GetChars(buffer, 0, result.Count, chars, 0, result.EndOfMessage);
                    message.Append(chars, 0, charCount);
                    if (!result.EndOfMessage)
                    {
                        continue;
                    }

                    await HandleEventAsync(log, dbFactory, registration, tools, state, callId, sessionId,
                        message.ToString(), cancellationToken);
                    message.Clear();
                }
            }
            finally
            {
                // Always stop and await the drain, also when the receive loop fails.
                sendCts.Cancel();
                try { await drainTask; } catch { /* best-effort */ }
            }
        }
        catch (OperationCanceledException)
        {
            // Detached — expected.
            log.Info($"[realtime:{callId}] control WS pump detached.");
        }
        catch (Exception ex)
        {
            log.Warning($"[realtime:{callId}] control WS pump failed: {ex.Message}");
        }
        finally
        {
            _eventHub.Publish(sessionId, "session.state", new { state = "ended", callId });
            Detach(callId);
        }
    }

    /// <summary>Handles one inbound event from the model.</summary>
    private async Task HandleEventAsync(ILog log, IDbContextFactory<AiAttainDbContext> dbFactory,
        PumpRegistration registration, IChatTool[] tools, PumpState state,
        string callId, int sessionId, string message, CancellationToken cancellationToken)
    {
        ChannelWriter<object> outbound = registration.Outbound.Writer;
        string type = "(unparsed)";
        JObject? data = null;
        try
        {
            data = JObject.Parse(message);
            type = (string?)data["type"] ?? "(untyped)";
        }
        catch
        {
            // Non-JSON frame; ignore but keep reading.
        }

        log.Debug($"[realtime:{callId}] event '{type}' ({message.Length} b)");

        if (type == "response.done")
        {
            await PersistUsageAsync(log, dbFactory, callId, sessionId, data, cancellationToken);
            return;
        }

        if (type == "response.output_item.done" && (string?)data?["item"]?["type"] == "function_call")
        {
            await ExecuteToolCallAsync(log, dbFactory, registration, tools, state, callId, sessionId,
                (JObject)data!["item"]!, cancellationToken);
            return;
        }

        // A user turn whose transcription fails may produce no speech, so the deferred response is
        // created anyway to avoid deadlocking the call. On success, a blank transcript is treated
        // as the model deciding "do not reply" (silence, background noise) and no response is created.
        if (type == "conversation.item.input_audio_transcription.failed" && state.ManualResponseCreation)
        {
            log.Warning($"[realtime:{callId}] user turn transcription failed — creating the response anyway.");
            outbound.TryWrite(new { type = "response.create" });
            return;
        }

        if (type == "conversation.item.input_audio_transcription.completed" && state.ManualResponseCreation)
        {
            if (string.IsNullOrWhiteSpace(data?["transcript"]?.Value<string>()))
            {
                log.Info($"[realtime:{callId}] user turn transcribed empty — no response created.");
                return;
            }

            outbound.TryWrite(new { type = "response.create" });
        }

        (string? role, string? content) = type switch
        {
            "conversation.item.input_audio_transcription.completed" => ("user", data?["transcript"]?.Value<string>()),
            "response.output_audio_transcript.done" => ("assistant", data?["transcript"]?.Value<string>()),
            _ => (null, null)
        };

        if (role is null || string.IsNullOrWhiteSpace(content))
        {
            return;
        }

        try
        {
            await using AiAttainDbContext db = await dbFactory.CreateDbContextAsync(cancellationToken);

            // A turn from one side ends the other side's open message; consecutive turns from the
            // same side extend the message they started.
            if (role == "user")
            {
                state.CarrierMessageId = null;
            }
            else
            {
                state.UserMessageId = null;
            }

            int? existingId = role == "user" ? state.UserMessageId : state.CarrierMessageId;
            List<ChatToolCallModel> toolCalls = [];

            GAIChatMessage chatMessage;
            if (existingId is { } id)
            {
                chatMessage = await db.Set<GAIChatMessage>().Include(m => m.ToolCalls)
                                   .FirstAsync(m => m.Id == id, cancellationToken);
                chatMessage.Content = string.IsNullOrEmpty(chatMessage.Content) ? content : chatMessage.Content + (role == "user" ? " " : "\n\n") + content;
                chatMessage.Timestamp = DateTime.UtcNow;
                toolCalls = chatMessage.ToolCalls.ToModel();
            }
            else
            {
                chatMessage = new GAIChatMessage
                {
                    SessionId = sessionId,
                    Role = role,
                    Content = content,
                    Timestamp = DateTime.UtcNow
                };
                db.Set<GAIChatMessage>().Add(chatMessage);
            }

            if (role == "user")
            {
                GAIChatSession? session = await db.Set<GAIChatSession>().FirstOrDefaultAsync(x => x.Id == sessionId, cancellationToken);
                if (ChatSessionTitle.TryApply(session, chatMessage.Content))
                {
                    _eventHub.Publish(sessionId, "session.title", new { session!.Title });
                }
            }

            await db.SaveChangesAsync(cancellationToken);

            // Only now adopt the id: the message is persisted and its tool calls can attach to it.
            if (role == "user")
            {
                state.UserMessageId = chatMessage.Id;
            }
            else
            {
                state.CarrierMessageId = chatMessage.Id;
            }

            _eventHub.Publish(sessionId, "message.final", new { role, content = chatMessage.Content, chatMessage.Id, toolCalls });
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            log.Warning($"[realtime:{callId}] failed to persist {role} turn to session #{sessionId}: {ex.GetBaseException().Message}");
        }
    }

    /// <summary>
    /// Pushes a call's CURRENT registration pins into its tool instances, immediately before execution. <c>ExecuteAsync</c>
    /// captures its filters from the pins up front, so a mid-execution refresh cannot change a running retrieval.
    /// </summary>
    internal static void ApplyLiveToolContext(IChatTool tool, UiContextModel? uiContext, int[]? liveSourceIds)
    {
        if (liveSourceIds is not null)
        {
            tool.GroundingSourceIds = liveSourceIds;
        }

        // General knowledge belongs to the call, not the retrieval pins: every tool reads it before executing,
        // so a mid-call switch governs the very next turn.
        tool.GeneralKnowledgeAllowed = uiContext?.GeneralAi ?? true;
    }

    /// <summary>Executes a model tool call and returns the result into the conversation.</summary>
    private async Task ExecuteToolCallAsync(ILog log, IDbContextFactory<AiAttainDbContext> dbFactory,
        PumpRegistration registration, IChatTool[] tools, PumpState state,
        string callId, int sessionId, JObject item, CancellationToken cancellationToken)
    {
        ChannelWriter<object> outbound = registration.Outbound.Writer;
        string name = (string?)item["name"] ?? string.Empty;
        string toolCallId = (string?)item["call_id"] ?? string.Empty;
        string arguments = (string?)item["arguments"] ?? "{}";

        // A tool call always closes the current segment — if it preceded the speech, the speech must
        // be persisted as its own message rather than poured into the one that started this round.
        state.UserMessageId = null;
 
        _eventHub.Publish(sessionId, "tool.call", new { name, arguments, call_id = toolCallId });

        Stopwatch stopwatch = Stopwatch.StartNew();

        string output;
        // A failed tool call returns its error as its output rather than aborting the pump: a model that cannot see
        // why it failed will retry the same call until the turn's tool budget is spent.
        try
        {
            if (name == UiContextToolName)
            {
                output = UiContextComposer.BuildNote(registration.UiContext, UiContextToolIntro) ?? UiContextToolEmptyOutput;
                log.Info($"[realtime:{callId}] tool '{name}' executed ({output.Length} chars).");
            }
            else
            {
                IChatTool? tool = tools.FirstOrDefault(t => t.Name == name);
                if (tool is null)
                {
                    output = $"Tool '{name}' is not available in this voice session.";
                    log.Warning($"[realtime:{callId}] model requested unavailable tool '{name}'.");
                }
                else
                {
                    ApplyLiveToolContext(tool, registration.UiContext, registration.GroundingSourceIds);
                    output = await tool.ExecuteAsync(arguments);
                    log.Info($"[realtime:{callId}] tool '{name}' executed ({output.Length} chars).");
                }
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            output = $"Tool '{name}' failed: {ex.GetBaseException().Message}";
            log.Warning($"[realtime:{callId}] tool '{name}' failed: {ex.GetBaseException().Message}");
        }

        stopwatch.Stop();

        try
        {
            await using AiAttainDbContext db = await dbFactory.CreateDbContextAsync(cancellationToken);
            
            // Reuse or create the carrier message for this turn
            if (state.CarrierMessageId is null)
            {
                GAIChatMessage carrier = new()
                {
                    SessionId = sessionId,
                    Role = "assistant",
                    Content = string.Empty,
                    Timestamp = DateTime.UtcNow
                };
                db.Set<GAIChatMessage>().Add(carrier);
                await db.SaveChangesAsync(cancellationToken);
                state.CarrierMessageId = carrier.Id;
            }

            GAIChatToolCall toolCall = new()
            {
                MessageId = state.CarrierMessageId.Value,
                CallId = toolCallId,
                Type = "function",
                FunctionName = name,
                Arguments = arguments,
                Result = output,
                Duration = stopwatch.Elapsed
            };
            db.Set<GAIChatToolCall>().Add(toolCall);
            await db.SaveChangesAsync(cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            log.Warning($"[realtime:{callId}] failed to persist tool call '{name}' to session #{sessionId}: {ex.GetBaseException().Message}");
        }
        _eventHub.Publish(sessionId, "tool.result", new { name, call_id = toolCallId, output = output.Length > 500 ? output[..500] + "…" : output });

        outbound.TryWrite(new
        {
            type = "conversation.item.create",
            item = new { type = "function_call_output", call_id = toolCallId, output }
        });
        outbound.TryWrite(new { type = "response.create" });
    }

    /// <summary>
    /// The single writer of the control channel: sends every queued frame in order until the channel is completed
    /// or the pump is cancelled.
    /// </summary>
    private static async Task DrainOutboundAsync(ILog log, ClientWebSocket ws, PumpRegistration registration,
        string callId, CancellationToken cancellationToken)
    {
        try
        {
            await foreach (object payload in registration.Outbound.Reader.ReadAllAsync(cancellationToken))
            {
                await SendAsync(ws, payload, cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
            // Detach during a send — expected.
        }
        catch (Exception ex)
        {
            log.Warning($"[realtime:{callId}] control WS send pump failed: {ex.Message}");
            // A dead writer strands every later frame silently, so teardown must follow the failure.
            try { registration.Cts.Cancel(); } catch (ObjectDisposedException) { /* already detached */ }
        }
    }

    private static Task SendAsync(ClientWebSocket ws, object payload, CancellationToken cancellationToken)
    {
        byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payload));
        return ws.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, endOfMessage: true, cancellationToken);
    }

    /// <summary>Records token usage for the completed response so the mixed-modality bill is reconstructible.</summary>
    private static async Task PersistUsageAsync(ILog log, IDbContextFactory<AiAttainDbContext> dbFactory,
        string callId, int sessionId, JObject? data, CancellationToken cancellationToken)
    {
        JObject? response = data?["response"] as JObject;
        JToken? usage = response?["usage"];
        if (usage is null)
        {
            return;
        }

        try
        {
            await using AiAttainDbContext db = await dbFactory.CreateDbContextAsync(cancellationToken);
            db.Set<GAIRealtimeUsage>().Add(new GAIRealtimeUsage
            {
                SessionId = sessionId,
                CallId = callId,
                ResponseId = (string?)response?["id"],
                UsageJson = usage.ToString(Formatting.None),
                Timestamp = DateTime.UtcNow
            });
            await db.SaveChangesAsync(cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            log.Warning($"[realtime:{callId}] failed to persist usage for session #{sessionId}: {ex.GetBaseException().Message}");
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        foreach (string callId in _pumps.Keys)
        {
            Detach(callId);
        }

        GC.SuppressFinalize(this);
    }
}
