using Attain.Core.Contract;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Module.AI.Core.Services
{
    /// <summary>Service for managing GPT realtime calls (SDP signalling + session lifecycle).</summary>
    public interface IRealtimeService : ICoreService, IServiceWithCache
    {
        /// <summary>Returns the deployment configured as realtime, or throws if none is configured.</summary>
        Task<GAIChatDeployment> GetRealtimeDeploymentAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns the gpt-4o-transcribe deployment configured on the realtime endpoint for
        /// conversation transcription, or <c>null</c> if none is configured.
        /// </summary>
        Task<GAIChatDeployment> GetTranscriptionDeploymentAsync(CancellationToken cancellationToken = default);

        /// <summary>Mints an ephemeral client secret for browser-direct calls (WebRTC).</summary>
        Task<RealtimeClientSecretModel> MintClientSecretAsync(CancellationToken cancellationToken = default);

        /// <summary>Submits the browser's SDP offer to Azure, persists the call, and returns the SDP answer.</summary>
        Task<RealtimeCallResponse> StartCallAsync(RealtimeCallRequest request, CancellationToken cancellationToken = default);

        /// <summary>Attaches (binds) a call that some worker is actively keeping alive.</summary>
        Task<bool> AttachCallAsync(string callId, RealtimeAttachRequest request, CancellationToken cancellationToken = default);

        /// <summary>Whether the caller may subscribe to a session's realtime event channel
        /// (the session's owner, or an administrator of it).</summary>
        Task<bool> CanReadSessionEventsAsync(int sessionId, CancellationToken cancellationToken = default);

        /// <summary>Ends a call and closes the Azure-side connection.</summary>
        Task EndCallAsync(string callId, CancellationToken cancellationToken = default);

        /// <summary>Persists updated per-session tuning and re-applies it to a live call.</summary>
        bool UpdateSessionTuning(string callId, RealtimeSessionTuningModel tuning);

        /// <summary>Persists a fresh UI context snapshot for a live call.</summary>
        bool UpdateUiContext(string callId, RealtimeContextUpdateRequest request);

        /// <summary>Gets built-in defaults and, for one session caller, that session's persisted values.</summary>
        Task<RealtimeTuningDefaultsResponse> GetTuningDefaultsAsync(CancellationToken cancellationToken = default);
    }
}
