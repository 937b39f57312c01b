using System;
using System.Collections.Generic;

namespace Attain.Contract.Models.Logging;

/// <summary>
/// Filters applied when browsing log entries in the admin UI. All filters are optional; an empty
/// filter returns the most recent entries. Local calls can be excluded so only "real" user and
/// customer activity is shown.
/// Keyword search looks anywhere within the entry - message, component, method, performance,
/// params, remote address, user agent and account - case-insensitive; with <see cref="Regex"/> the
/// keyword is a regular expression instead.
/// </summary>
public class LogFilterModel
{
    public ICollection<string>? Levels { get; set; }
    public string? Keyword { get; set; }
    public bool Regex { get; set; }
    public bool ExcludeLocal { get; set; }
    public bool ExcludeSupport { get; set; }
    public DateTime? FromUtc { get; set; }
    public DateTime? ToUtc { get; set; }
}

public class LogItemModel
{
    public int Id { get; set; }
    public string? Level { get; set; }
    public string? Message { get; set; }
    public string? Frontend { get; set; }
    public string? RemoteAddress { get; set; }
    public string? UserAgent { get; set; }
    public DateTime Time { get; set; }
    public int? AccountId { get; set; }
    public string? AccountName { get; set; }
    public int? ProxyId { get; set; }
    public Guid? CorrelationId { get; set; }
}

public class ScimLogFilterModel
{
    public ICollection<string>? Outcomes { get; set; }
    public ICollection<string>? Operations { get; set; }
    public string? Keyword { get; set; }
}

public class ScimLogItemModel
{
    public int Id { get; set; }
    public DateTime Time { get; set; }
    public string? Kind { get; set; }
    public string? ErrorCode { get; set; }
    public string? Message { get; set; }
    public int RequestId { get; set; }
    public string? RequestUri { get; set; }
}

public class UsageFilterModel
{
    public ICollection<int>? Layers { get; set; }
    public string? Keyword { get; set; }
    public bool Regex { get; set; }
    public bool ExcludeLocal { get; set; }
    public bool ExcludeSupport { get; set; }
    public DateTime? FromUtc { get; set; }
    public DateTime? ToUtc { get; set; }
}

public class UsageItemModel
{
    public int Id { get; set; }
    public int Layer { get; set; }
    public string? Component { get; set; }
    public string? Method { get; set; }
    public string? Params { get; set; }
    public string? Performance { get; set; }
    public string? Frontend { get; set; }
    public string? RemoteAddress { get; set; }
    public string? UserAgent { get; set; }
    public DateTime Time { get; set; }
    public int? AccountId { get; set; }
    public string? AccountName { get; set; }
    public int? ProxyId { get; set; }
    public Guid? CorrelationId { get; set; }
}
