using System;
using System.Collections.Generic;
using System.Threading;

namespace Attain.Module.AI.Configuration
{
    /// <summary>
    /// Per-session fan-out of realtime events. Buffers a replay window so a client that has a
    /// sequence number can reconnect with <c>afterSeq</c> and catch up without losing events.
    /// </summary>
    public interface IRealtimeSessionEventHub
    {
        /// <summary>Publishes an event to all current subscribers (no-op if none).</summary>
        void Publish(int sessionId, string type, object data);

        /// <summary>Subscribes from "now" until cancelled (events since the last one returned).</summary>
        IAsyncEnumerable<RealtimeSessionEvent> Subscribe(int sessionId, CancellationToken cancellationToken);

        /// <summary>
        /// Subscribes with replay: begins at the given sequence number (events strictly after it,
        /// falling back to "now" if older than the replay window) and emits heartbeats while idle.
        /// </summary>
        IAsyncEnumerable<RealtimeSessionEvent> Subscribe(int sessionId, long afterSeq, TimeSpan heartbeat, CancellationToken cancellationToken);
    }
}
