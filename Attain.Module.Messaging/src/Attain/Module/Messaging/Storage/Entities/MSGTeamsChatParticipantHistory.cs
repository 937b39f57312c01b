/*
 * Holds one history row of a Teams chat participant with the participant's fields, and the base
 * type's SetRecordId hook stores the given id in Id.
 */
using Attain.Storage.Contract;

namespace Attain.Module.Messaging.Storage.Entities;

public class MSGTeamsChatParticipantHistory : SharedHistory<int>
{
    public int Id { get; set; }
    public int TeamsChatId { get; set; }
    public int? AccountId { get; set; }
    public bool External { get; set; }
    public string Data { get; set; } = string.Empty;
    /// <summary>
    /// The string ids default to empty, so a new row holds empty strings rather than null until
    /// set.
    /// </summary>
    public string? TenantId { get; set; } = string.Empty;
    public string? UserId { get; set; } = string.Empty;
    public string? DisplayName { get; set; } = string.Empty;
    public bool Deleted { get; set; }

    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
