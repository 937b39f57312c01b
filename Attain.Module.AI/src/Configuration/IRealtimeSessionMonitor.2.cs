/*
 * Declares the background component that keeps one long-lived provider connection per voice call,
 * started by Attach and released by Detach. While a call is attached, tuning changes and UI
 * context changes go through separate Try methods. Each returns false when the call id is not
 * monitored, so callers can tell an unknown call apart from a success. Attachment announcements
 * are keyed by session id instead of call id.
 */
using Attain.Contract.Models;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Configuration;

/// <summary>
///   Lifecycle manager for a service-side Realtime session monitor.
///   Owns one websocket per call_id; longer-lived than a request.
/// </summary>
public interface IRealtimeSessionMonitor
{
    /// <summary>
    ///   Spawns and starts monitoring the given call. Returns immediately;
    ///   the monitor connects to gpt-realtime and runs in the
    ///   background until Detach is called or the call's websocket closes.
    /// </summary>
    void Attach(
        GAIChatDeployment deployment,
        string callId,
        int sessionId,
        AccountContextModel accountContext,
        RealtimeSessionTuningModel tuning,
        bool manualResponseCreation,
        UiContextModel uiContext,
        int[] groundingSourceIds);

    /// <summary>
    /// Stops monitoring the call id given to Attach, as the counterpart of that method.
    /// </summary>
    void Detach(string callId);

    /// <summary>
    ///   Sends a session.update to a monitored call: tuning changes only
    ///   (server VAD, eagerness, noise reduction, voice, modalities),
    ///   not UI context. Returns false if the call isn't monitored.
    /// </summary>
    bool TryUpdateSession(string callId, RealtimeSessionTuningModel tuning);

    /// <summary>
    ///   Updates the per-call UI context (route + visible state) without
    ///   touching the session config. Subsequent
    ///   conversation.item.create events stamped by the controller will
    ///   reflect this state. Returns false if the call isn't monitored.
    /// </summary>
    bool TryUpdateUiContext(string callId, UiContextModel context, int[] groundingSourceIds);
    /// <summary>
    /// Like the other Try methods, it returns a bool. It is addressed by the integer session id
    /// given to Attach, not the call id, and the phase comes from AttachmentAnnouncementPhase.
    /// </summary>
    bool TryAnnounceAttachment(int sessionId, int attachmentId, string fileName, AttachmentAnnouncementPhase phase);

    /// <summary>
    ///   Number of calls currently being monitored. Useful for diagnostics.
    /// </summary>
    int ActiveCount { get; }
}
