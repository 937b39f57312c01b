using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Contract.Services;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Module.AI.Configuration;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Contract.Services;
using Attain.Module.AI.Core.Services;
using Attain.Module.AI.Core.Tools;
using Attain.Module.AI.Core.Utility;
using Attain.Module.AI.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;

namespace Attain.Module.AI.Core.Services;

/// <summary>
/// AI Realtime (voice) sessions. Prepares the per-session ephemeral key and completes the browser↔Azure
/// WebRTC handshake via the <see cref="RealtimeAzureClient"/>, and supervises each call through the shared
/// <see cref="IRealtimeSessionMonitor"/> (mid-call tuning updates + the server-cancel gate for empty turns).
/// </summary>
[ServiceExport(typeof(IRealtimeService), typeof(IAiCoreUtilityService), DependencyScope.Singleton)]
[ServiceFilter]
public class RealtimeService : AiCoreService, IRealtimeService
{
    private readonly RealtimeAzureClient _azureClient;
    private readonly IRealtimeSessionMonitor _sessionMonitor;
    private readonly IChatUtilityService _chatUtility;
    private readonly IEnumerable<IChatTool> _chatTools;
    //One Azure hop on a warm connection is well under a second. A call whose start (instructions assembly +
    //mint + SDP) exceeds this had to rebuild a stage, trip the pooled connection's reset race (the one-time
    //retry), or wait out a proxy round-trip - worth surfacing, since a slow start is dead air before the
    //assistant's first word.
    private const long SlowCallStartMs = 5000;

    public RealtimeService(AiCoreDependencies coreDependencies, IHttpClientFactory httpClientFactory,
        IRealtimeSessionMonitor sessionMonitor, IChatUtilityService chatUtility, IEnumerable<IChatTool> chatTools)
        : base(coreDependencies)
    {
        _azureClient = new RealtimeAzureClient(httpClientFactory);
        _sessionMonitor = sessionMonitor;
        _chatUtility = chatUtility;
        _chatTools = chatTools;
    }

    public Task<GAIChatDeployment> GetRealtimeDeploymentAsync(CancellationToken cancellationToken = default)
        => ResolveDeploymentAsync(DeploymentType.Realtime, cancellationToken);

    public Task<GAIChatDeployment> GetTranscriptionDeploymentAsync(CancellationToken cancellationToken = default)
        => ResolveDeploymentAsync(DeploymentType.Transcription, cancellationToken);

    /// <summary>
    /// The configured user-transcription deployment name, or null when none is configured -
    /// in which case the session is minted without user transcription rather than failing the whole call.
    /// </summary>
    private async Task<string?> ResolveTranscriptionModelAsync(CancellationToken cancellationToken)
    {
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

    private async Task<GAIChatDeployment> ResolveDeploymentAsync(DeploymentType type, CancellationToken cancellationToken)
    {
        //Scoped per call: a singleton holding its own db context would be unsafe, and the resolution is one
        //cheap indexed read off the call-setup critical path.
#if DEBUG
        var isDebug = true;
#else
        var isDebug = false;
#endif
        await using var db = _asyncDbFactory.CreateDbContext();
        var deployment = await db.Set<GAIChatDeployment>()
            .AsNoTracking()
            .Where(x => x.Active && x.Preview == isDebug && x.Type == type)
            .OrderBy(x => x.Id)
            .FirstOrDefaultAsync(cancellationToken);

        return deployment ?? throw new RealtimeDeploymentMissingException(type, isDebug);
    }

    public async Task<RealtimeClientSecretModel> MintClientSecretAsync(CancellationToken cancellationToken = default)
    {
        var deployment = await GetRealtimeDeploymentAsync(cancellationToken);
        //The transcription model rides along so a standalone mint matches what a call's mint produces for the
        //same deployment; no instructions and no tools.
        var transcriptionModel = await ResolveTranscriptionModelAsync(cancellationToken);
        return await _azureClient.MintClientSecretAsync(deployment, transcriptionModel, null, null, cancellationToken);
    }

    public async Task<RealtimeCallResponse> StartCallAsync(RealtimeCallRequest request, CancellationToken cancellationToken = default)
    {
        var acc = AccountContext.Current ?? throw new UnauthorizedAccessException("User not authenticated or the context expired. Please reload the page.");
        var deployment = await GetRealtimeDeploymentAsync(cancellationToken);

        //Phase clocks - the log line below names where a slow start lost its time.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        long instructionsMs = 0, mintMs = 0, sdpMs = 0;

        //Creating-or-resuming persists its own chat session so the voice transcript rides the standard history.
        //No messages are sent here.
        await using var db = _asyncDbFactory.CreateDbContext();
        GAIChatSession session;

        if (request.SessionId is { } existingSessionId)
        {
            session = await db.Set<GAIChatSession>().FirstOrDefaultAsync(s => s.Id == existingSessionId, cancellationToken)
                ?? throw new InvalidOperationException($"Chat session #{existingSessionId} was not found.");

            if (session.ParticipantId != acc.Id)
                throw new UnauthorizedAccessException("The chat session does not belong to the current user.");
        }
        else
        {
            session = new GAIChatSession { Title = "New Chat", ParticipantId = acc.Id };
            db.Set<GAIChatSession>().Add(session);
            await db.SaveChangesAsync(cancellationToken);
        }

        //A failure to assemble the instructions is non-fatal: the call just starts ungrounded rather than erroring.
        string? instructions = null;
        var stepStart = clock.ElapsedMilliseconds;

        try
        {
            instructions = await _chatUtility.BuildRealtimeInstructionsAsync(session.Id, request.UiContext, cancellationToken);
        }
        catch (Exception ex)
        {
            Log.Warning($"Realtime instructions assembly failed for session #{session.Id} — starting ungrounded: {ex.Message}");
        }

        instructionsMs = clock.ElapsedMilliseconds - stepStart;

        //Function tools, shaped for the Realtime session.tools wire format.
        var toolSchemas = RealtimeSessionMonitor.FilterRealtimeTools(_chatTools, acc.IsAdmin)
            .Select(t => (object)new
            {
                type = "function",
                name = t.Name,
                description = t.Description,
                parameters = t.GetParametersSchema()
            })
            .ToList();

        //The UI-context function tool, beside the catalog's tools.
        toolSchemas.Add(RealtimeSessionMonitor.BuildUiContextToolSchema());

        //The configured user-transcription model, so caller audio comes back as input-transcription deltas.
        var transcriptionModel = await ResolveTranscriptionModelAsync(cancellationToken);

        stepStart = clock.ElapsedMilliseconds;
        var secret = await _azureClient.MintClientSecretAsync(
            deployment, transcriptionModel, instructions, toolSchemas, cancellationToken);

        mintMs = clock.ElapsedMilliseconds - stepStart;

        //Surfaced loudly: without the echo the empty-turn gate is off and the service keeps auto-answering.
        if (!secret.ManualResponseCreation)
            Log.Warning($"Realtime mint on '{deployment.Name}' did not echo audio.input.turn_detection.create_response = false; empty-turn gate is OFF for this call and the service will keep auto-answering.");

        //Launch the call; a failure is logged here at Warn for the operator and rethrown.
        try
        {
            stepStart = clock.ElapsedMilliseconds;
            var launch = await _azureClient.StartCallAsync(deployment, secret.Value, request.SdpOffer, cancellationToken);
            sdpMs = clock.ElapsedMilliseconds - stepStart;
            launch.SessionId = session.Id;
            launch.Tuning = secret.Tuning;
            launch.ResponseGateArmed = secret.ManualResponseCreation;
            var timing = $"instructions {instructionsMs} ms, Azure mint {mintMs} ms, Azure SDP call {sdpMs} ms, total {clock.ElapsedMilliseconds} ms";
            var startedMessage = $"Realtime call '{launch.CallId}' started on deployment '{deployment.Name}' (chat session #{session.Id}, {toolSchemas.Count} tools; {timing}).";
            if (clock.ElapsedMilliseconds > SlowCallStartMs)
                Log.Warning($"Slow realtime call start — {startedMessage}");
            else
                Log.Info(startedMessage);

            //Supervise the call from here on: mid-call tuning via session.update and the create_response = false
            //backstop for empty turns.
            _sessionMonitor.Attach(deployment, launch.CallId, session.Id, acc, secret.Tuning,
                secret.ManualResponseCreation, request.UiContext, request.GroundingSourceIds);

            return launch;
        }
        catch (Exception ex)
        {
            Log.Warning($"Realtime call creation failed on deployment '{deployment.Name}': {ex.Message}");
            throw;
        }
    }

    public async Task<RealtimeTuningDefaultsResponse> GetTuningDefaultsAsync(CancellationToken cancellationToken = default)
    {
        //What the service reports as this deployment's contract, for the tuning panel to display: the mint
        //echoes the session object the service built, and the gate echo states the auto-response behavior.
        var echoed = await MintClientSecretAsync(cancellationToken);

        return new RealtimeTuningDefaultsResponse
        {
            Tuning = echoed.Tuning,
            ResponseGateArmed = echoed.ManualResponseCreation
        };
    }

    //A value out of range is a caller bug, not a transient service condition - the argument exception
    //reports it to the caller.
    private static readonly string[] NoiseReductionModes = new[] { "off", "near_field", "far_field" };

    public bool UpdateSessionTuning(string callId, RealtimeSessionTuningModel tuning)
    {
        if (tuning is null)
            throw new ArgumentException("Tuning is required.");

        if (tuning.Threshold is { } threshold && (threshold < 0 || threshold > 1))
            throw new ArgumentException("Threshold must be between 0 and 1.");

        if (tuning.SilenceDurationMs is { } silence && (silence < 100 || silence > 5000))
            throw new ArgumentException("SilenceDurationMs must be between 100 and 5000.");

        if (tuning.PrefixPaddingMs is { } prefix && (prefix < 0 || prefix > 2000))
            throw new ArgumentException("PrefixPaddingMs must be between 0 and 2000.");

        if (tuning.NoiseReduction != null && !NoiseReductionModes.Contains(tuning.NoiseReduction))
            throw new ArgumentException($"NoiseReduction must be one of: {string.Join(", ", NoiseReductionModes)}.");

        var applied = _sessionMonitor.TryUpdateSession(callId, tuning);

        //Not-found is mid-call noise (the call already ended), not an error: warn and let the caller see false.
        if (!applied)
            Log.Warning($"Realtime tuning update for call '{callId}' found no attached session.");

        return applied;
    }

    public bool UpdateUiContext(string callId, RealtimeContextUpdateRequest? request)
    {
        //Republishes the UI context (null clears it) and the optional grounding source ids of a live call.
        var applied = _sessionMonitor.TryUpdateUiContext(callId, request?.UiContext, request?.GroundingSourceIds);

        //Not-found is mid-call noise (the call already ended), not an error: warn and let the caller see false.
        if (!applied)
            Log.Warning($"Realtime UI-context update for call '{callId}' found no attached session.");

        return applied;
    }

    public Task EndCallAsync(string callId, CancellationToken cancellationToken = default)
    {
        //The server-side half of ending a call: stop supervising it so no cancel gate or tuning retry lands on a
        //connection that is going away.
        _sessionMonitor.Detach(callId);

        Log.Info($"Realtime call '{callId}' ended by the user.");

        return Task.CompletedTask;
    }
}
