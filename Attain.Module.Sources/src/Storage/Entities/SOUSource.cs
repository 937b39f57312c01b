using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.Sources.Storage.Entities;

/// <summary>
/// Represents a source of information that has been accepted for use in generating System Artifacts.
/// This is the central entity that links together source types, artifacts, summaries, and state transition logs.
/// </summary>
public class SOUSource : SharedVersionableWithHistory<SOUSourceHistory, int>
{
    /// <summary>
    /// Database-generated identifier for the source.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Editor provided title.
    /// </summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Reasoning of why this source is important.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Discreet foreign key to SourceType.
    /// </summary>
    [ForeignKey("SourceType")]
    public int SourceTypeId { get; set; }

    /// <summary>
    /// Navigation property to SourceType.
    /// </summary>
    public virtual REFSourceType SourceType { get; set; } = null!;

    /// <summary>
    /// Discreet foreign key to SourceStatus.
    /// </summary>
    [ForeignKey("Status")]
    public int StatusId { get; set; }

    /// <summary>
    /// Navigation property to REFStatus.
    /// </summary>
    public virtual REFStatus Status { get; set; } = null!;

    /// <summary>
    /// Discreet foreign key to AuthorityLevel.
    /// </summary>
    [ForeignKey("AuthorityLevel")]
    public int AuthorityLevelId { get; set; }

    /// <summary>
    /// Navigation property to AuthorityLevel.
    /// </summary>
    public virtual REFSourceAuthority AuthorityLevel { get; set; } = null!;

    /// <summary>
    /// When accepted by source maintainer (UTC).
    /// </summary>
    public DateTime? AcceptedAt { get; set; }

    /// <summary>
    /// Foreign key (account id) to the account that accepted the source.
    /// </summary>
    public int? AcceptedBy { get; set; }

    /// <summary>
    /// Navigation property to artifacts.
    /// </summary>
    public virtual ICollection<SOUArtifact> Artifacts { get; set; } = null!;

    /// <summary>
    /// Navigation property to source summaries.
    /// </summary>
    public virtual ICollection<SOUSourceSummary> Summaries { get; set; } = null!;

    /// <summary>
    /// Navigation property to state transition logs.
    /// </summary>
    public virtual ICollection<SOUStateTransitionLog> StateTransitionLogs { get; set; } = null!;

    public virtual SOUIndexState? IndexState { get; set; }

    /// <summary>
    /// Gets the unique identifier for this source.
    /// </summary>
    /// <returns>The source id.</returns>
    public override int GetRecordId()
    {
        return Id;
    }

    /// <summary>
    /// Called when creating a history record. Copies all properties from SOUSource to SOUSourceHistory.
    /// </summary>
    /// <param name="history">The history record to update.</param>
    protected override void OnCreateHistory(SOUSourceHistory history)
    {
        history.Id = Id;
        history.Title = Title;
        history.Description = Description;
        history.SourceTypeId = SourceTypeId;
        history.StatusId = StatusId;
        history.AuthorityLevelId = AuthorityLevelId;
        history.AcceptedAt = AcceptedAt;
        history.AcceptedBy = AcceptedBy;
    }
}
