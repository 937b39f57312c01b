/*
 * Runs the server side of live voice calls. It picks the realtime deployment from the database,
 * mints an Azure client secret carrying instructions, tool schemas and an optional transcription
 * model, forwards the caller's SDP offer, and hands the resulting call id to the session monitor.
 * Every call is tied to a chat session the account owns, which is either resumed or newly saved.
 * Tuning and UI-context updates reach a call only after StartCallAsync or AttachCallAsync has
 * attached it to the monitor. Each deployment lookup opens its own short-lived database context.
 */
using System.Diagnostics;
using System.Net.Http;
using Attain.Core.Contract.Configuration;
using Attain.Module.AI.Configuration;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Core.Tools;
using Attain.Module.AI.Core.Utility;
using Attain.Module.AI.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.AI.Core.Services
{
    [ServiceExport(typeof(IRealtimeService), typeof(IAiCoreUtilityService), DependencyScope.Scoped)]
    [ServiceFilter]
    public class RealtimeService : AiCoreService, IRealtimeService
    {
        /// <summary>
        /// Built here from the injected HTTP client factory rather than injected itself, so each
        /// service instance owns one client.
        /// </summary>
        private readonly RealtimeAzureClient _azureClient;
        /// <summary>
        /// Holds the in-memory state of attached calls, keyed by call id; every method after the
        /// call start works through it.
        /// </summary>
        private readonly IRealtimeSessionMonitor _sessionMonitor;
        private readonly IChatUtilityService _chatUtility;
        /// <summary>
        /// Every registered chat tool; each call start filters this by the caller's admin flag
        /// before sending schemas to Azure.
        /// </summary>
        private readonly IEnumerable<IChatTool> _chatTools;

        /// <summary>Total call-start durations above this are logged at the Warning level.</summary>
        private const long SlowCallStartMs = 5000;

        public RealtimeService(AiCoreDependencies coreDependencies,
                               IHttpClientFactory httpClientFactory,
                               IRealtimeSessionMonitor sessionMonitor,
                               IChatUtilityService chatUtility,
                               IEnumerable<IChatTool> chatTools)
            : base(coreDependencies)
        {
            _azureClient = new RealtimeAzureClient(httpClientFactory);
            _sessionMonitor = sessionMonitor;
            _chatUtility = chatUtility;
            _chatTools = chatTools;
        }

        /// <summary>
        /// Throws RealtimeDeploymentMissingException when no active, non-preview realtime
        /// deployment exists, so callers fail before doing any other work.
        /// </summary>
        public Task<GAIChatDeployment> GetRealtimeDeploymentAsync(CancellationToken cancellationToken = default)
            => ResolveDeploymentAsync(Attain.Contract.Enums.DeploymentType.Realtime, cancellationToken);

        // Same active/non-preview filters as realtime.
        public Task<GAIChatDeployment> GetTranscriptionDeploymentAsync(CancellationToken cancellationToken = default)
            => ResolveDeploymentAsync(Attain.Contract.Enums.DeploymentType.Transcription, cancellationToken);

        /// <summary>
        /// The transcription model name to request inside realtime sessions. Returns
        /// null — realtime continues WITHOUT transcription — when no usable deployment
        /// exists; the gap is logged so the admin sees the awareness feature is out.
        /// </summary>
        private async Task<string?> ResolveTranscriptionModelAsync(CancellationToken cancellationToken)
        {
            // Only the missing-deployment case is absorbed; database and other errors still
            // propagate to the caller.
            try
            {
                return (await GetTranscriptionDeploymentAsync(cancellationToken)).Name;
            }
            catch (RealtimeDeploymentMissingException ex)
            {
                Log.Warning($"{ex.Message} Realtime sessions will run without user transcription.");
                return null;
            }
        }

        private async Task<GAIChatDeployment> ResolveDeploymentAsync(Attain.Contract.Enums.DeploymentType type, CancellationToken cancellationToken)
        {
            // Each lookup opens and disposes its own context, separate from any context the caller
            // holds.
            await using var db = _asyncDbFactory.CreateDbContext();
            // OrderBy id: a tenant with two active realtime deployments (renamed/replaced)
            // must resolve deterministically — oldest active deployment wins, not heap order.
            return await db.Set<GAIChatDeployment>()
                .AsNoTracking()
                .Where(x => x.Active
                         && !x.Preview
                         && x.Type == type)
                .OrderBy(x => x.Id)
                .FirstOrDefaultAsync(cancellationToken)
                ?? throw new RealtimeDeploymentMissingException(type, false);
        }

        /// <summary>
        /// Passes only the deployment and transcription model, with no instructions or tool
        /// schemas; GetTuningDefaultsAsync reads the tuning from this result.
        /// </summary>
        public async Task<RealtimeClientSecretModel> MintClientSecretAsync(CancellationToken cancellationToken = default)
        {
            var deployment = await GetRealtimeDeploymentAsync(cancellationToken);
            var transcriptionModel = await ResolveTranscriptionModelAsync(cancellationToken);
            return await _azureClient.MintClientSecretAsync(deployment, transcriptionModel, cancellationToken: cancellationToken);
        }

        public async Task<RealtimeCallResponse> StartCallAsync(RealtimeCallRequest request, CancellationToken cancellationToken = default)
        {
            // The account must be known first, because session ownership and tool filtering both
            // depend on it.
            var acc = AccountContext.Current
                ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");

            // Fail fast — no chat session yet — when no realtime deployment is configured.
            var deployment = await GetRealtimeDeploymentAsync(cancellationToken);

            // Step timers: every part of start-up is logged, and a slow total start is flagged.
            var clock = Stopwatch.StartNew();
            // The logged total also covers session, tool and transcription work, which have no
            // step time of their own, so the steps can sum to less than the total; the first
            // deployment lookup happens before the clock starts.
            long instructionsMs = 0, mintMs = 0, sdpMs = 0;

            await using var db = _asyncDbFactory.CreateDbContext();

            // Resume an existing chat history when the caller passes a session id the
            // account owns; otherwise start a fresh one.
            GAIChatSession session;
            // A supplied id must name an existing session owned by this account; a missing session
            // and another user's session throw different exceptions.
            if (request.SessionId is { } existingSessionId)
            {
                var resumed = await db.Set<GAIChatSession>()
                    .FirstOrDefaultAsync(s => s.Id == existingSessionId, cancellationToken);

                session = resumed ?? throw new InvalidOperationException($"Chat session #{existingSessionId} was not found.");

                if (session.ParticipantId != acc.Id)
                    throw new UnauthorizedAccessException("The chat session does not belong to the current user.");
            }
            else
            {
                // Saved right away so that session.Id is set before it goes to instruction
                // building, the response and the monitor.
                session = new GAIChatSession
                {
                    Title = "New Chat",
                    ParticipantId = acc.Id,
                };

                db.Set<GAIChatSession>().Add(session);
                await db.SaveChangesAsync(cancellationToken);
            }

            // Grounding stays best-effort: a failure must never block a call start.
            string? instructions = null;
            var stepStart = clock.ElapsedMilliseconds;
            try
            {
                instructions = await _chatUtility.BuildRealtimeInstructionsAsync(
                    session.Id, request.UiContext, cancellationToken);
            }
            catch (Exception ex)
            {
                Log.Warning($"Realtime instructions assembly failed for session #{session.Id} — starting ungrounded: {ex.Message}");
            }
            instructionsMs = clock.ElapsedMilliseconds - stepStart;

            // Each allowed tool becomes a function entry; the cast to object makes the list hold
            // object, so the UI-context schema of any other shape can be added afterwards.
            var toolSchemas = RealtimeSessionMonitor.FilterRealtimeTools(_chatTools, acc.IsAdmin)
                .Select(t => (object)new
                {
                    type = "function",
                    name = t.Name,
                    description = t.Description,
                    parameters = t.GetParametersSchema(),
                })
                .ToList();
            // The UI-context tool every session carries.
            toolSchemas.Add(RealtimeSessionMonitor.BuildUiContextToolSchema());

            // Transcription awareness (best-effort): resolved after the DB-backed chat
            // session work so a missing transcription deployment never blocks the call —
            // absence just logs (via the resolver) and the session goes out untranscribed.
            var transcriptionModel = await ResolveTranscriptionModelAsync(cancellationToken);

            stepStart = clock.ElapsedMilliseconds;
            // The secret is minted with this call's instructions, tools and transcription model;
            // its Tuning and ManualResponseCreation are reused for the response and for the
            // monitor.
            var secret = await _azureClient.MintClientSecretAsync(deployment, transcriptionModel,
                instructions, toolSchemas, cancellationToken);
            mintMs = clock.ElapsedMilliseconds - stepStart;
            // A false ManualResponseCreation means the empty-turn gate is off; the call still goes
            // ahead, and the condition is only logged.
            if (!secret.ManualResponseCreation)
            {
                Log.Warning($"Realtime mint on '{deployment.Name}' did not echo audio.input.turn_detection.create_response = false; empty-turn gate is OFF for this call and the service will keep auto-answering.");
            }

            try
            {
                stepStart = clock.ElapsedMilliseconds;
                // The secret's Value authorizes the SDP exchange, and the offer is passed through
                // as received; the result carries the call id.
                var result = await _azureClient.StartCallAsync(deployment, secret.Value, request.SdpOffer, cancellationToken);
                sdpMs = clock.ElapsedMilliseconds - stepStart;

                // Link the attached call to its chat session so the client can resume it.
                result.SessionId = session.Id;
                // The client receives the same effective tuning and gate state that go to the
                // monitor, matching the fields AttachCallAsync accepts.
                result.Tuning = secret.Tuning;
                result.ResponseGateArmed = secret.ManualResponseCreation;

                var timing = $"instructions {instructionsMs} ms, Azure mint {mintMs} ms, Azure SDP call {sdpMs} ms, total {clock.ElapsedMilliseconds} ms";
                var summary = $"Realtime call '{result.CallId}' started on deployment '{deployment.Name}' (chat session #{session.Id}, {toolSchemas.Count} tools; {timing}).";
                // Example: a total of 5200 ms exceeds SlowCallStartMs and logs a Warning, while
                // exactly 5000 ms stays at Info.
                if (clock.ElapsedMilliseconds > SlowCallStartMs)
                    Log.Warning($"Slow realtime call start — {summary}");
                else
                    Log.Info(summary);

                // Attach runs only after the Azure call succeeds, so a failed SDP exchange leaves
                // nothing attached under this call id.
                _sessionMonitor.Attach(deployment, result.CallId, session.Id, acc, secret.Tuning,
                    secret.ManualResponseCreation, request.UiContext, request.GroundingSourceIds);

                return result;
            }
            catch (Exception ex)
            {
                // Any failure inside the block, including Attach, is logged with the deployment
                // name and rethrown unchanged.
                Log.Warning($"Realtime call creation failed on deployment '{deployment.Name}': {ex.Message}");
                throw;
            }
        }

        /// <summary>Defaults as mint resolves them.</summary>
        public async Task<RealtimeTuningDefaultsResponse> GetTuningDefaultsAsync(CancellationToken cancellationToken = default)
        {
            // Mints a real client secret only to read its resolved tuning; the secret itself is
            // discarded.
            var minted = await MintClientSecretAsync(cancellationToken);
            return new RealtimeTuningDefaultsResponse
            {
                Tuning = minted.Tuning,
                ResponseGateArmed = minted.ManualResponseCreation
            };
        }

        public bool UpdateSessionTuning(string callId, RealtimeSessionTuningModel tuning)
        {
            // A null tuning is rejected; null fields inside it skip the checks below and reach the
            // monitor as they are.
            if (tuning is null)
                throw new ArgumentException("Tuning is required.");

            // Bounds are inclusive: Threshold 1 and SilenceDurationMs 5000 pass, while 1.01 and
            // 5001 throw.
            if (tuning.Threshold is { } threshold && (threshold < 0 || threshold > 1))
                throw new ArgumentException("Threshold must be between 0 and 1.");
            if (tuning.SilenceDurationMs is { } silence && (silence < 100 || silence > 5000))
                throw new ArgumentException("SilenceDurationMs must be between 100 and 5000.");
            if (tuning.PrefixPaddingMs is { } padding && (padding < 0 || padding > 2000))
                throw new ArgumentException("PrefixPaddingMs must be between 0 and 2000.");
            // Array.IndexOf matches strings exactly and case-sensitively, so "Far_Field" is
            // rejected while "far_field" passes.
            if (tuning.NoiseReduction is not null && Array.IndexOf(NoiseReductionModes, tuning.NoiseReduction) < 0)
                throw new ArgumentException($"NoiseReduction must be one of: {string.Join(", ", NoiseReductionModes)}.");

            // Validation runs first, so a rejected value never reaches the monitor; false means no
            // session is attached under callId.
            var updated = _sessionMonitor.TryUpdateSession(callId, tuning);
            if (!updated)
                Log.Warning($"Realtime tuning update for call '{callId}' found no attached session.");

            return updated;
        }

        /// <summary>
        /// Forwards the UI context and grounding sources to the attached session
        /// (see <see cref="RealtimeSessionMonitor.TryUpdateUiContext"/>).
        /// False when no session is attached for the call.
        /// </summary>
        public bool UpdateUiContext(string callId, RealtimeContextUpdateRequest request)
        {
            // A null request forwards a null context and null source ids instead of throwing.
            var updated = _sessionMonitor.TryUpdateUiContext(callId, request?.UiContext, request?.GroundingSourceIds);
            if (!updated)
                Log.Warning($"Realtime UI-context update for call '{callId}' found no attached session.");

            return updated;
        }

        /// <summary>
        /// Re-points the relay at a call whose in-memory session is gone (e.g. the AI
        /// service restarted under the client's WebRTC connection). False when already
        /// attached.
        /// </summary>
        public async Task<bool> AttachCallAsync(string callId, RealtimeAttachRequest request, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(callId))
                throw new ArgumentException("Call ID is required.");

            if (request is null)
                throw new ArgumentException("Attach request is required.");

            var acc = AccountContext.Current
                ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");

            // An already attached call returns false before any database read or ownership check,
            // and the existing session is left as it is.
            if (_sessionMonitor.IsAttached(callId))
                return false;

            await using var db = _asyncDbFactory.CreateDbContext();

            // Read without tracking because the session is only checked, never changed.
            var session = await db.Set<GAIChatSession>()
                .AsNoTracking()
                .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken)
                ?? throw new InvalidOperationException($"Chat session #{request.SessionId} was not found.");

            if (session.ParticipantId != acc.Id)
                throw new UnauthorizedAccessException("The chat session does not belong to the current user.");

            // The deployment is looked up again here, so the re-attached call uses whichever
            // active realtime deployment currently resolves first.
            var deployment = await GetRealtimeDeploymentAsync(cancellationToken);
            // Tuning and gate state come from the request; no secret is minted on this path.
            _sessionMonitor.Attach(deployment, callId, session.Id, acc, request.Tuning,
                request.ResponseGateArmed, request.UiContext, request.GroundingSourceIds);
            Log.Info($"Realtime call '{callId}' re-attached on deployment '{deployment.Name}' (chat session #{session.Id}, gate armed: {request.ResponseGateArmed}).");

            return true;
        }

        /// <summary>
        /// Whether the session exists and belongs to the current user.
        /// </summary>
        public async Task<bool> CanReadSessionEventsAsync(int sessionId, CancellationToken cancellationToken = default)
        {
            // Unlike the other entry points, a missing account yields false instead of an
            // exception.
            var acc = AccountContext.Current;

            if (acc is null)
                return false;

            await using var db = _asyncDbFactory.CreateDbContext();

            // One query checks both existence and ownership, so a missing session and another
            // user's session both return false.
            return await db.Set<GAIChatSession>()
                .AsNoTracking()
                .AnyAsync(s => s.Id == sessionId && s.ParticipantId == acc.Id, cancellationToken);
        }

        public Task EndCallAsync(string callId, CancellationToken cancellationToken = default)
        {
            // Only the in-memory session is dropped; the chat session record stays in the
            // database, so it can be resumed later.
            _sessionMonitor.Detach(callId);
            Log.Info($"Realtime call '{callId}' ended by the user.");
            return Task.CompletedTask;
        }

        /// <summary>Noise-reduction modes the realtime API accepts (see <see cref="RealtimeSessionTuningModel.NoiseReduction"/>).</summary>
        private static readonly string[] NoiseReductionModes = ["off", "near_field", "far_field"];
    }
}
