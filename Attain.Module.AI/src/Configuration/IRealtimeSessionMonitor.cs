/*
 * Contract for keeping live realtime calls alive and changing them while they run, keyed by call
 * id. Attach starts a monitor with the call's deployment, account context, tuning, UI context and
 * grounding source ids, and Detach ends it. The update and announcement methods return false when
 * no monitor is attached, so callers learn whether a change reached a live call. IsAttached and
 * ActiveCount report the current set of monitors.
 */
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Configuration
{
    /// <summary>
    /// A call must be attached before TryUpdateSession or TryUpdateUiContext can apply changes
    /// live; TryAnnounceAttachment alone is addressed by session id rather than call id.
    /// </summary>
    public interface IRealtimeSessionMonitor
    {
        /// <summary>Starts the keep-alive loop for a call. No-op if a monitor is already attached for
        /// this call id (e.g. a re-attach after a client reload).</summary>
        void Attach(GAIChatDeployment deployment, string callId, int sessionId, AccountContextModel accountContext, RealtimeSessionTuningModel tuning, bool manualResponseCreation, UiContextModel uiContext, int[] groundingSourceIds);

        /// <summary>Stops and removes the monitor for a call (best-effort; safe to call repeatedly).</summary>
        void Detach(string callId);

        /// <summary>Persists new tuning and re-applies <c>session.update</c> live; returns <c>true</c> if
        /// the call is currently attached.</summary>
        bool TryUpdateSession(string callId, RealtimeSessionTuningModel tuning);

        /// <summary>Persists a fresh UI context and grounded item group; returns <c>true</c> if attached.</summary>
        bool TryUpdateUiContext(string callId, UiContextModel context, int[] groundingSourceIds);

        /// <summary>
        /// Announces an attachment's lifecycle to the model — a conversation item on the live wire and a
        /// persisted chat transcript line — so the child angles react to uploads mid-call. Returns
        /// <c>true</c> when the call is attached (or no live wire); announcements for other owners'
        /// calls are dropped.
        /// </summary>
        bool TryAnnounceAttachment(int sessionId, int attachmentId, string fileName, AttachmentAnnouncementPhase phase);

        /// <summary>Gets a value indicating whether the specified call is attached and currently active.</summary>
        bool IsAttached(string callId);

        /// <summary>Gets the number of currently attached calls.</summary>
        int ActiveCount { get; }
    }
}
