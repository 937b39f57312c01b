namespace Attain.Api.Configuration.MemoryGuard;

using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

/// <summary>
/// Counts the requests that are in flight, so the memory guard can let a request that is
/// still being written finish before it restarts the process.
/// </summary>
public sealed class RequestActivityMiddleware
{
    private readonly RequestDelegate _next;
    private readonly RequestActivityTracker _tracker;

    public RequestActivityMiddleware(RequestDelegate next, RequestActivityTracker tracker)
    {
        this._next = next;
        this._tracker = tracker;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        this._tracker.Enter();
        try
        {
            // The count drops when the response has been produced, not when the client has
            // finished receiving it, which is what "in flight" means here.
            await this._next(context);
        }
        finally
        {
            this._tracker.Exit();
        }
    }
}

/// <summary>
/// The number of requests that are in flight at any moment, and when the last one finished.
/// </summary>
public sealed class RequestActivityTracker
{
    private int _inFlight;
    private long _lastCompletedTicks = DateTime.UtcNow.Ticks;

    /// <summary>Gets the number of requests being processed right now.</summary>
    public int InFlight => Volatile.Read(ref this._inFlight);

    /// <summary>Gets when the most recent request finished, as recorded by <see cref="Exit"/>.</summary>
    public DateTime LastCompletedUtc => new DateTime(Volatile.Read(ref this._lastCompletedTicks), DateTimeKind.Utc);

    /// <summary>Called when a request starts.</summary>
    public void Enter() => Interlocked.Increment(ref this._inFlight);

    /// <summary>Called when a request finishes.</summary>
    public void Exit()
    {
        Interlocked.Decrement(ref this._inFlight);
        Volatile.Write(ref this._lastCompletedTicks, DateTime.UtcNow.Ticks);
    }
}
