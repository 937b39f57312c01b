/*
 * Delivers per-session events to in-process subscribers. Each Subscribe call registers its own
 * unbounded channel under the session id and yields what Publish writes there until cancelled or
 * disposed, then unregisters. Publish drops events for sessions without subscribers.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading.Channels;

using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.AI.Configuration;

public sealed record RealtimeSessionEvent(long Seq, string Type, object? Data, DateTime Ts);

[Export(typeof(IRealtimeSessionEventHub), DependencyScope.Application)]
public class RealtimeSessionEventHub : IRealtimeSessionEventHub
{
    /// <summary>
    /// Session id maps to subscription id, which maps to that subscriber's channel.
    /// </summary>
    private readonly ConcurrentDictionary<int, ConcurrentDictionary<Guid, Channel<RealtimeSessionEvent>>> _subscribers = new();
    private long _seq;

    public void Publish(int sessionId, string type, object? data)
    {
        if (!_subscribers.TryGetValue(sessionId, out var subs))
            return;

        // The sequence is shared across sessions, so one session may see 1 then 4.
        var ev = new RealtimeSessionEvent(Interlocked.Increment(ref _seq), type, data, DateTime.UtcNow);

        foreach (var channel in subs.Values)
            channel.Writer.TryWrite(ev);
    }

    public async IAsyncEnumerable<RealtimeSessionEvent> Subscribe(
        int sessionId,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var subId = Guid.NewGuid();
        var channel = Channel.CreateUnbounded<RealtimeSessionEvent>();

        ConcurrentDictionary<Guid, Channel<RealtimeSessionEvent>> subs;
        // Sharing this lock with cleanup keeps a new subscriber from joining a session dictionary
        // just being removed.
        lock (_subscribers)
        {
            subs = _subscribers.GetOrAdd(sessionId, _ => new ConcurrentDictionary<Guid, Channel<RealtimeSessionEvent>>());
            subs.TryAdd(subId, channel);
        }

        try
        {
            await foreach (var ev in channel.Reader.ReadAllAsync(cancellationToken))
                yield return ev;
        }
        finally
        {
            // Runs on cancellation or when the consumer stops enumerating early.
            lock (_subscribers)
            {
                subs.TryRemove(subId, out _);
                if (subs.IsEmpty)
                    _subscribers.TryRemove(sessionId, out _);
            }
        }
    }
}
