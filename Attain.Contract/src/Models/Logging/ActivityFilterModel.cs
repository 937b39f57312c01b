/*
 * Data shapes for an activity report. A filter selects a time range and exclusions; the result
 * lists per-day user counts and per-person-day rows. A person-day request fetches a detail model
 * broken into visits, top components, slowest calls and traffic sources. The request repeats the
 * filter's exclusion and gap settings with the same defaults.
 */
namespace Attain.Contract.Models.Logging;

public class ActivityFilterModel
{
    /// <summary>
    /// Both bounds are nullable, so a filter may leave either one unset.
    /// </summary>
    public DateTime? FromUtc { get; set; }
    public DateTime? ToUtc { get; set; }
    public bool TrafficDaysOnly { get; set; }
    /// <summary>
    /// Exclusions default to true and the gap to 30 minutes whenever a caller leaves them unset.
    /// </summary>
    public bool ExcludeLocal { get; set; } = true;
    public bool ExcludeSupport { get; set; } = true;

    public int SessionGapMinutes { get; set; } = 30;

    /// <summary>
    /// WindowDays has no initializer and so defaults to 0.
    /// </summary>
    public int WindowDays { get; set; }
}

public class ActivityDayCountModel
{
    public DateTime Day { get; set; }
    public int UserCount { get; set; }
}

public class ActivityPersonDayModel
{
    public DateTime Day { get; set; }
    public int AccountId { get; set; }
    public string? AccountName { get; set; }
    public DateTime FirstUtc { get; set; }
    public DateTime LastUtc { get; set; }
    public int CorrelationCount { get; set; }
    public int Visits { get; set; }
    public int EventCount { get; set; }
}

public class ActivityLogModel
{
    /// <summary>
    /// Unlike the filter, the result's bounds are non-nullable, so a response always carries
    /// concrete FromUtc and ToUtc values.
    /// </summary>
    public DateTime FromUtc { get; set; }
    public DateTime ToUtc { get; set; }
    /// <summary>
    /// Days and People start as empty lists, so a new result never holds null collections.
    /// </summary>
    public List<ActivityDayCountModel> Days { get; set; } = new();
    public List<ActivityPersonDayModel> People { get; set; } = new();
}

/// <summary>
/// Request for one person-day detail hydration. Filters match the list so a
/// detail pane cannot reveal rows the chosen scope would hide.
/// </summary>
public class ActivityPersonDayRequestModel
{
    public int AccountId { get; set; }
    public DateTime Day { get; set; }
    public bool ExcludeLocal { get; set; } = true;
    public bool ExcludeSupport { get; set; } = true;
    public int SessionGapMinutes { get; set; } = 30;
}

public class ActivityVisitSegmentModel
{
    public DateTime StartUtc { get; set; }
    public DateTime EndUtc { get; set; }
    public int RequestCount { get; set; }
    public int EventCount { get; set; }
}

public class ActivityLabelCountModel
{
    public string Label { get; set; } = string.Empty;
    public int Count { get; set; }
}

public class ActivitySlowCallModel
{
    public DateTime TimeUtc { get; set; }
    public string? Component { get; set; }
    public string? Method { get; set; }
    public string? Performance { get; set; }
    /// <summary>
    /// Seconds is a double, so durations keep fractions of a second.
    /// </summary>
    public double Seconds { get; set; }
    public int SameCount { get; set; }
    public int SameSlowCount { get; set; }
}

public class ActivityProxyModel
{
    public int ProxyId { get; set; }
    public string? Name { get; set; }
    public int Count { get; set; }
}

public class ActivityPersonDayDetailModel
{
    public int AccountId { get; set; }
    public string? AccountName { get; set; }
    public DateTime Day { get; set; }
    public DateTime FirstUtc { get; set; }
    public DateTime LastUtc { get; set; }
    public int EventCount { get; set; }
    public int RequestCount { get; set; }
    public int VisitCount { get; set; }
    public int ActiveSeconds { get; set; }
    public int ApiCount { get; set; }
    public int ApiIncompleteCount { get; set; }
    public int UiCount { get; set; }
    public int CoreCount { get; set; }
    public int PerfNormal { get; set; }
    public int PerfAttention { get; set; }
    public int PerfProblematic { get; set; }
    /// <summary>
    /// Truncated is a plain flag set by whoever fills the model; every list below starts empty
    /// rather than null.
    /// </summary>
    public bool Truncated { get; set; }
    public List<ActivityVisitSegmentModel> Visits { get; set; } = new();
    public List<ActivityLabelCountModel> TopComponents { get; set; } = new();
    public List<ActivitySlowCallModel> SlowestCalls { get; set; } = new();
    public List<ActivityLabelCountModel> Frontends { get; set; } = new();
    public List<ActivityLabelCountModel> RemoteAddresses { get; set; } = new();
    public List<ActivityLabelCountModel> UserAgents { get; set; } = new();
    public List<ActivityProxyModel> Proxies { get; set; } = new();
}
