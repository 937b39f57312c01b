/*
 * Holds one message of a Teams chat: its participant, content and preview, an optional data
 * string, pinned and deleted flags, creation time, and the message id on the Teams side.
 */
using Newtonsoft.Json;

namespace Attain.Contract.Models.Messaging;

public class TeamsChatMessageModel
{
    public int Id { get; set; }
    public int TeamsChatId { get; set; }
    public TeamsChatParticipantModel? Participant { get; set; }

    [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
    public string? Content { get; set; }
    public string? Preview { get; set; }

    [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
    public string? Data { get; set; }
    public bool Pinned { get; set; }
    public string? TeamsMessageId { get; set; }
    public DateTime CreatedAt { get; set; }
    public bool Deleted { get; set; }

    public TeamsChatMessageModel()
    { }
}
