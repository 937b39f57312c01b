namespace Attain.Api.Configuration.MemoryGuard;

/// <summary>
/// Point-in-time readings for one guard pass.
/// MeasureLiveHeapMb is a delegate so cheap evaluations (working set below the
/// soft limit) never force a blocking, LOH-compacting collection.
/// </summary>
public sealed record MemoryGuardSample(
    long WorkingSetMb,
    Func<long> MeasureLiveHeapMb,
    int InFlightRequests,
    DateTime LastRequestCompletedUtc);
