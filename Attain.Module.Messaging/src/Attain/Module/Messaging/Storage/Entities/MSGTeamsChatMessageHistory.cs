/*
 * History snapshot of a chat message. TeamsChatId and ParticipantId are nullable here, and
 * SetRecordId lets the base write the source message's id into Id.
 */
using Attain.Storage.Contract;

namespace Attain.Module.Messaging.Storage.Entities;

public class MSGTeamsChatMessageHistory : SharedHistory<int>
{
    public int Id { get; set; }
    public int? TeamsChatId { get; set; }
    public int? ParticipantId { get; set; }
    public string Content { get; set; } = string.Empty;
    public string Preview { get; set; } = string.Empty;
    public string Data { get; set; } = string.Empty;
    public bool Pinned { get; set; }
    public string TeamsMessageId { get; set; } = string.Empty;
    public bool Deleted { get; set; }

    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
