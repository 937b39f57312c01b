using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.Sources.Storage.Entities;

/// <summary>
/// Tracks state transition log changes for audit. Version 2 schema.
/// </summary>
public class SOUStateTransitionLogHistory : SharedHistory<int>
{
    /// <summary>Database generated unique primary key.</summary>
    public int Id { get; set; }

    /// <summary>Source identifier.</summary>
    public int? SourceId { get; set; }

    /// <summary>Previous status identifier.</summary>
    public int? PreviousStatusId { get; set; }

    /// <summary>New status identifier.</summary>
    public int? NewStatusId { get; set; }

    /// <summary>Type of transition.</summary>
    public string? TransitionType { get; set; }

    /// <summary>Account responsible for the transition.</summary>
    public int? ActorId { get; set; }

    /// <summary>Timestamp when transition occurred.</summary>
    public DateTime? TransitionedAt { get; set; }

    /// <summary>Optional reason for the transition.</summary>
    public string? Reason { get; set; }

    /// <summary>JSON result/details.</summary>
    public string? ValidationResultJson { get; set; }

    /// <summary>
    /// Sets the record identifier.
    /// </summary>
    /// <param name="id">The state transition log id.</param>
    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
