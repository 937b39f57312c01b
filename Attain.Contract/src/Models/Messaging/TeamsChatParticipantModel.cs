/*
 * Describes a chat participant, optionally tied to an account through a nullable AccountId;
 * DisplayName and UserId must be set in initializers yet may be set to null.
 */
using Newtonsoft.Json;

namespace Attain.Contract.Models.Messaging;

public class TeamsChatParticipantModel
{
    public int Id { get; set; }
    public int? AccountId { get; set; }

    [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
    public string? Data { get; set; }
    public required string? DisplayName { get; set; }
    public string? Description { get; set; }
    public required string? UserId { get; set; }
    public string? TenantId { get; set; }
    public bool Deleted { get; set; }

    public ICollection<int> ReportIds { get; set; }
}
