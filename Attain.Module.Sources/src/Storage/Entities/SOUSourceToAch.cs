using Attain.Storage.Contract;
using Attain.Storage.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Module.Sources.Storage.Entities;

/// <summary>
/// Links control Ach records to SOUSource.
/// </summary>
public class SOUSourceToAch : SharedLinkWithHistory<SOUSourceToAchHistory, int>
{

    /// <summary>
    /// Foreign key to SOUSource.
    /// </summary>
    [ForeignKey("Source")]
    public int SourceId { get; set; }

    /// <summary>
    /// Navigation property to SOUSource.
    /// </summary>
    public virtual SOUSource Source { get; set; } = null!;

    /// <summary>
    /// Foreign key to Ach (control).
    /// </summary>
    [ForeignKey("Ach")]
    public int AchId { get; set; }

    /// <summary>
    /// Navigation property to Ach.
    /// </summary>
    public virtual CORAch Ach { get; set; } = null!;

    /// <summary>
    /// Type of link (e.g., "mandatory-reference").
    /// </summary>
    public string LinkType { get; set; } = string.Empty;

    /// <summary>
    /// Optional context or reasoning for this link.
    /// </summary>
    public string? Notes { get; set; }

    /// <summary>
    /// Called when creating a history record.
    /// </summary>
    /// <param name="history">The history record to update.</param>
    protected override void OnCreateLinkHistory(SOUSourceToAchHistory history)
    {
        history.SourceId = SourceId;
        history.AchId = AchId;
        history.LinkType = LinkType;
        history.Notes = Notes;
    }
}
