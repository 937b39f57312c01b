using Attain.Storage.Contract;

namespace Attain.Module.Sources.Storage.Entities;

/// <summary>
/// Tracks summary changes for audit. Version 2 schema.
/// </summary>
public class SOUSourceSummaryHistory : SharedHistory<int>
{
    /// <summary>Database generated unique primary key.</summary>
    public int Id { get; set; }

    /// <summary>Source identifier.</summary>
    public int? SourceId { get; set; }

    /// <summary>'01' = Summary.</summary>
    public string? SummaryType { get; set; }

    /// <summary>The summary text content.</summary>
    public string? SummaryText { get; set; }

    /// <summary>Token count for the summary.</summary>
    public int? TokenCount { get; set; }

    /// <summary>When generated.</summary>
    public DateTime? GeneratedAt { get; set; }

    /// <summary>User/system identifier who generated the summary.</summary>
    public string? GeneratedBy { get; set; }

    /// <summary>Source status at generation time.</summary>
    public int? SourceStatusAtGen { get; set; }

    /// <summary>
    /// Sets the record identifier.
    /// </summary>
    /// <param name="id">The summary id.</param>
    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
