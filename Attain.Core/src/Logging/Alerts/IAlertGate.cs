/*
 * Declares the alert gate. It turns usage records and exceptions into alert decisions, records
 * dispatched alerts, and exposes a status snapshot and a reset. Every time-dependent member takes
 * the current time as an argument instead of reading a clock.
 */
using Attain.Contract.Models.Logging;
using Attain.Core.Contract.Configuration;
using System;

namespace Attain.Core.Logging.Alerts;

/// <summary>
/// Decides whether a latency usage record or an error should raise an alert,
/// and tracks dispatched alerts for the status view.
/// </summary>
public interface IAlertGate
{
    TimeSpan Window { get; }

    /// <summary>Returns the alert thresholds, read through <paramref name="loader"/>.</summary>
    ThresholdStore GetThresholds(Func<ThresholdStore> loader, DateTime now);

    PerformanceAlertDecision EvaluateUsage(LogPayload usage, ThresholdStore thresholds, DateTime now);

    /// <summary>
    /// Error evaluation takes no thresholds, only the exception and the time.
    /// </summary>
    ErrorAlertDecision EvaluateError(Exception exception, DateTime now);

    /// <summary>Records that an alert went out for <paramref name="key"/>.</summary>
    void RecordDispatch(string kind, string key, Guid? correlationId, int suppressed, string jobId, DateTime now);

    /// <summary>Observation snapshot for the admin status view.</summary>
    AlertGateStatusModel Snapshot(DateTime now);

    /// <summary>Clear the gate state for one key (or all when null).</summary>
    void Reset(string key = null);
}
