using System.Collections.Generic;

namespace Attain.Contract.Models.Logging;

/// <summary>
/// The throttling window for a key (key = <c>performance-alert:&lt;kind&gt;</c> or
/// <c>exception</c>). Only the current window matters; coalesced repeats are counted in
/// <see cref="Suppressed"/> and reported on the next dispatched email.
/// </summary>
public class AlertThrottleEntryModel
{
    public string Key { get; set; } = string.Empty;
    public DateTime? LastSent { get; set; }
    public int Suppressed { get; set; }
}

/// <summary>
/// One dispatched alert email — the operator-log record emitted at post-enqueue time.
/// </summary>
public class AlertDispatchModel
{
    public DateTime Time { get; set; }
    public string Kind { get; set; } = string.Empty;
    public string Key { get; set; } = string.Empty;
    public Guid? CorrelationId { get; set; }
    public string? JobId { get; set; }
    public int Suppressed { get; set; }
}

/// <summary>
/// Operational state of the alert gate plus recent alert log entries — for the admin status
/// view.
/// </summary>
public class AlertGateStatusModel
{
    public string? Thresholds { get; set; }
    public DateTime? ThresholdsLoadedAt { get; set; }
    public int WindowMinutes { get; set; }
    public int RememberedCorrelations { get; set; }
    public IList<AlertThrottleEntryModel> Throttle { get; set; } = new List<AlertThrottleEntryModel>();
    public IList<AlertDispatchModel> Dispatched { get; set; } = new List<AlertDispatchModel>();
}

/// <summary>
/// One captured alert log entry.
/// </summary>
public class AlertLogEntryModel
{
    public long Id { get; set; }
    public DateTime Time { get; set; }
    public string? Level { get; set; }
    public string? Message { get; set; }
    public Guid? CorrelationId { get; set; }
}

/// <summary>
/// Combined operational state of alerts: the gate snapshot plus recent captured alert entries.
/// </summary>
public class AlertsStatusModel
{
    public AlertGateStatusModel Gate { get; set; } = new();
    public IList<AlertLogEntryModel> Recent { get; set; } = new List<AlertLogEntryModel>();
    public string? Recipients { get; set; }
    public string? RedirectTo { get; set; }
    public bool EmailEnabled { get; set; }
    public bool FailSafe { get; set; }
    public int ThresholdMs { get; set; }
}

/// <summary>
/// Outcome of a manual test alert: dispatch through the same throttled pipeline that real alerts
/// use (rate limits are not bypassed) and the Hangfire job that was enqueued. Unless
/// <see cref="Dispatched"/> is false, the test email is in flight or delivered to the recipients below.
/// </summary>
public class AlertTestResultModel
{
    public bool Dispatched { get; set; }
    public string Kind { get; set; } = string.Empty;
    public Guid? CorrelationId { get; set; }
    public string? JobId { get; set; }
    public string? Reason { get; set; }
    public string? Recipients { get; set; }
    public string? RedirectTo { get; set; }

    /// <summary>
    /// For kind=performance, which check the alert-carrying call came from: <c>attention</c> or
    /// <c>problematic</c>; null for exceptions.
    /// </summary>
    public string? Performance { get; set; }
}
