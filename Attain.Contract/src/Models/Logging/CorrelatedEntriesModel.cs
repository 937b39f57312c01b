using System;
using System.Collections.Generic;

namespace Attain.Contract.Models.Logging;

/// <summary>
/// All log and usage entries that share one correlation id - a full browser journey end to end.
/// </summary>
public class CorrelatedEntriesModel
{
    public Guid CorrelationId { get; set; }
    public ICollection<LogItemModel>? ApiLogs { get; set; }
    public ICollection<UsageItemModel>? ApiUsage { get; set; }
    public ICollection<LogItemModel>? WebLogs { get; set; }
    public ICollection<UsageItemModel>? WebUsage { get; set; }
    public int Count => (ApiLogs?.Count ?? 0) + (ApiUsage?.Count ?? 0) + (WebLogs?.Count ?? 0) + (WebUsage?.Count ?? 0);
}
