namespace Attain.Core.Admin;

/// <summary>
/// One row of the activity query.
/// </summary>
internal sealed class PersonDayRow
{
    public DateTime Time { get; set; }
    public Guid? CorrelationId { get; set; }
    public string Component { get; set; }
    public string Method { get; set; }
    public string Performance { get; set; }
    public string Frontend { get; set; }
    public string RemoteAddress { get; set; }
    public string UserAgent { get; set; }
    public int? ProxyId { get; set; }
    public int Layer { get; set; }
}

/// <summary>
/// One row of the visits-per-day counter for an account.
/// </summary>
internal sealed class ActivityVisitRow
{
    public int AccountId { get; set; }
    public DateTime Day { get; set; }
    public int Visits { get; set; }
}
