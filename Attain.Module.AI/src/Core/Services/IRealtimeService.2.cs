/*
 * Declares the server-side contract for live voice calls: resolving the realtime and transcription
 * deployments, minting short-lived client secrets, and starting, tuning and ending monitored
 * calls. A call begins with StartCallAsync, which registers it. UpdateSessionTuning and
 * UpdateUiContext then act only on a registered call and return false otherwise. EndCallAsync
 * tears down the monitor. The two update methods are synchronous and return a bool, so callers
 * learn at once whether this server holds the call. GetTuningDefaultsAsync supplies the starting
 * values for the browser's call options form.
 */
using Attain.Core.Contract;
using Attain.Storage.Contract;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Core.Services;

/// <summary>
/// Inherits ICoreService and IServiceWithCache, so an implementation must meet both base contracts
/// as well as the call methods. Every per-call method is keyed by the string call id.
/// </summary>
public interface IRealtimeService : ICoreService, IServiceWithCache
{
    /// <summary>
    ///   Returns the first / default gpt-realtime deployment.
    /// </summary>
    Task<GAIChatDeployment> GetRealtimeDeploymentAsync(CancellationToken cancellationToken = default);

    /// <summary>
    ///   Returns the deployment used for account-page speech transcription.
    /// </summary>
    Task<GAIChatDeployment> GetTranscriptionDeploymentAsync(CancellationToken cancellationToken = default);

    /// <summary>
    ///   Mints an ephemeral Realtime client secret for the preferred
    ///   deployment. The browser uses it to open the WebRTC connection
    ///   so the long-lived provider API key stays server-side.
    /// </summary>
    Task<RealtimeClientSecretModel> MintClientSecretAsync(CancellationToken cancellationToken = default);

    /// <summary>
    ///   Service-managed Realtime call: applies tuner context + session
    ///   knobs server-side and registers the call so client data channel
    ///   connections are authorized, instead of letting the browser POST
    ///   the SDP/session document to the provider directly.
    /// </summary>
    Task<RealtimeCallResponse> StartCallAsync(RealtimeCallRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    ///   Ends the Realtime provider call, interrupts any related
    ///   background activity such as deep-reasoning response creation,
    ///   and disposes the long-lived server-side session monitor.
    /// </summary>
    Task EndCallAsync(string callId, CancellationToken cancellationToken = default);

    /// <summary>
    ///   Applies a tuning-only update to the monitored session
    ///   (server VAD / eagerness / noise reduction / voice /
    ///   modalities). Sends session.update to the provider. Returns
    ///   false if the call isn't registered with this server.
    /// </summary>
    bool UpdateSessionTuning(string callId, RealtimeSessionTuningModel tuning);

    /// <summary>
    ///   Updates the per-call UI context (route + visible state)
    ///   without touching the session config. Future
    ///   conversation.item.create events will use it.
    /// </summary>
    bool UpdateUiContext(string callId, RealtimeContextUpdateRequest request);

    /// <summary>
    ///   Returns the gpt-realtime defaults the browser should prefill
    ///   into the Call Options form.
    /// </summary>
    Task<RealtimeTuningDefaultsResponse> GetTuningDefaultsAsync(CancellationToken cancellationToken = default);
}
