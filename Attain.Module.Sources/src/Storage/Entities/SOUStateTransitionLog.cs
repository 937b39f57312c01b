using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Module.Sources.Storage.Entities;

/// <summary>
/// Outlines the life-cycle of a source, from intake to retirement.
/// Tracks state transitions with validation results.
/// </summary>
public class SOUStateTransitionLog : SharedVersionableWithHistory<SOUStateTransitionLogHistory, int>
{
    /// <summary>
    /// Database-generated identifier for the state transition log.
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
    /// Type of transition (e.g., "Status").
    /// </summary>
    public string TransitionType { get; set; } = string.Empty;

    /// <summary>
    /// Previous status identifier.
    /// </summary>
    public int PreviousStatusId { get; set; }

    /// <summary>
    /// New status identifier.
    /// </summary>
    public int NewStatusId { get; set; }

    /// <summary>
    /// Account responsible for the transition.
    /// </summary>
    public int ActorId { get; set; }

    /// <summary>
    /// Timestamp when transition occurred.
    /// </summary>
    public DateTime TransitionedAt { get; set; }

    /// <summary>
    /// Optional reason for the transition.
    /// </summary>
    public string? Reason { get; set; }

    /// <summary>
    /// JSON result/details (e.g., validation output).
    /// </summary>
    public string? ValidationResultJson { get; set; }

    /// <summary>
    /// Gets the unique identifier for this state transition log.
    /// </summary>
    /// <returns>The state transition log id.</returns>
    public override int GetRecordId()
    {
        return Id;
    }

    /// <summary>
    /// Called when creating a history record.
    /// </summary>
    /// <param name="history">The history record to update.</param>
    protected override void OnCreateHistory(SOUStateTransitionLogHistory history)
    {
        history.Id = Id;
        history.SourceId = SourceId;
        history.PreviousStatusId = PreviousStatusId;
        history.NewStatusId = NewStatusId;
        history.TransitionType = TransitionType;
        history.ActorId = ActorId;
        history.TransitionedAt = TransitionedAt;
        history.Reason = Reason;
        history.ValidationResultJson = ValidationResultJson;
    }
}
