using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Module.Sources.Storage.Entities;

/// <summary>
/// Derived artifacts, translations, or variants. Immutable snapshots by design.
/// </summary>
public class SOUSourceSummary : SharedVersionableWithHistory<SOUSourceSummaryHistory, int>
{
    /// <summary>
    /// Database-generated identifier for the source summary.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Discreet foreign key to SOUSource.
    /// </summary>
    [ForeignKey("Source")]
    public int SourceId { get; set; }

    /// <summary>
    /// Navigation property to SOUSource.
    /// </summary>
    public virtual SOUSource Source { get; set; } = null!;

    /// <summary>
    /// '01' = Summary. Might have language key.
    /// </summary>
    public string? SummaryType { get; set; }

    /// <summary>
    /// The summary text content.
    /// </summary>
    public string? SummaryText { get; set; }

    /// <summary>
    /// Token count for the summary.
    /// </summary>
    public int TokenCount { get; set; }

    /// <summary>
    /// When generated (UTC).
    /// </summary>
    public DateTime GeneratedAt { get; set; }

    /// <summary>
    /// User/system identifier who generated the summary.
    /// </summary>
    public string? GeneratedBy { get; set; }

    /// <summary>
    /// Source status at generation time.
    /// </summary>
    public int SourceStatusAtGen { get; set; }

    /// <summary>
    /// Gets the unique identifier for this summary.
    /// </summary>
    /// <returns>The summary id.</returns>
    public override int GetRecordId()
    {
        return Id;
    }

    /// <summary>
    /// Called when creating a history record.
    /// </summary>
    /// <param name="history">The history record to update.</param>
    protected override void OnCreateHistory(SOUSourceSummaryHistory history)
    {
        history.Id = Id;
        history.SourceId = SourceId;
        history.SummaryType = SummaryType;
        history.SummaryText = SummaryText;
        history.TokenCount = TokenCount;
        history.GeneratedAt = GeneratedAt;
        history.GeneratedBy = GeneratedBy;
        history.SourceStatusAtGen = SourceStatusAtGen;
    }
}
