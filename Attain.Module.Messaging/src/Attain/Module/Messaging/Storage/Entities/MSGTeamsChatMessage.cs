/*
 * Stores one message of a Teams chat. A message must belong to a chat but may have no participant.
 * It carries content, a preview, raw data, pin and delete flags, and the Teams-side message id.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Module.Messaging.Storage.Entities;

public class MSGTeamsChatMessage : SharedVersionableWithHistory<MSGTeamsChatMessageHistory, int>
{
    public int Id { get; set; }

    [ForeignKey(nameof(TeamsChat))]
    public int TeamsChatId { get; set; }
    public virtual MSGTeamsChat TeamsChat { get; set; }

    /// <summary>
    /// ParticipantId is nullable, so a message can be saved without a linked participant.
    /// </summary>
    [ForeignKey(nameof(Participant))]
    public int? ParticipantId { get; set; }
    public virtual MSGTeamsChatParticipant Participant { get; set; }

    public string Content { get; set; } = string.Empty;
    public string Preview { get; set; } = string.Empty;
    public string Data { get; set; } = string.Empty;
    public bool Pinned { get; set; }
    public string TeamsMessageId { get; set; } = string.Empty;
    public bool Deleted { get; set; }

    public override int GetRecordId()
    {
        return Id;
    }

    /// <summary>
    /// Copies all nine persisted fields into the history row, so each snapshot mirrors the
    /// message's state.
    /// </summary>
    protected override void OnCreateHistory(MSGTeamsChatMessageHistory history)
    {
        history.Id = Id;
        history.TeamsChatId = TeamsChatId;
        history.ParticipantId = ParticipantId;
        history.Content = Content;
        history.Preview = Preview;
        history.Data = Data;
        history.Pinned = Pinned;
        history.TeamsMessageId = TeamsMessageId;
        history.Deleted = Deleted;
    }
}
