/*
 * Declares the attachment phases and a per-session publish and subscribe hub for realtime events.
 */
namespace Attain.Module.AI.Configuration;

public enum AttachmentAnnouncementPhase
{
    Uploaded,
    Ready,
    Failed
}

/// <summary>
///   Process-local fan-out for realtime voice/session events. Published by
///   <see cref="IRealtimeSessionMonitor"/> and consumed by long-lived UI
///   subscribers.
/// </summary>
public interface IRealtimeSessionEventHub
{
    /// <summary>
    /// Routes events by integer session id; type names the event and data carries its payload.
    /// </summary>
    void Publish(int sessionId, string type, object data);

    /// <summary>
    /// Streams one session's events as an async sequence; the token ends the subscription.
    /// </summary>
    IAsyncEnumerable<RealtimeSessionEvent> Subscribe(int sessionId, CancellationToken cancellationToken);
}
