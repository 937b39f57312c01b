/*
 * Declares the gate for performance and error alerts: it supplies thresholds, judges usage
 * payloads and exceptions, records dispatches, and reports or resets its state.
 */
using System;
using Attain.Contract.Models.Logging;
using Attain.Core.Contract.Configuration;

namespace Attain.Core.Logging.Alerts
{
    public interface IAlertGate
    {
        TimeSpan Window { get; }

        /// <summary>
        /// Each time-dependent call takes the current time as an argument, and thresholds come from
        /// the caller's loader delegate.
        /// </summary>
        ThresholdStore GetThresholds(Func<ThresholdStore> loader, DateTime now);

        PerformanceAlertDecision EvaluateUsage(LogPayload usage, ThresholdStore thresholds, DateTime now);

        ErrorAlertDecision EvaluateError(Exception exception, DateTime now);

        void RecordDispatch(string kind, string key, Guid? correlationId, int suppressed, string jobId, DateTime now);

        AlertGateStatusModel Snapshot(DateTime now);

        /// <summary>
        /// The key defaults to null.
        /// </summary>
        void Reset(string key = null);
    }
}
