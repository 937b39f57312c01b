/*
 * Stores one Teams chat tied to an achievement by AchId, together with its external chat id, a
 * title and a free-form data string.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Module.Messaging.Storage.Entities;

public class MSGTeamsChat : SharedVersionableWithHistory<MSGTeamsChatHistory, int>
{
    public int Id { get; set; }

    [ForeignKey(nameof(Achievement))]
    public int AchId { get; set; }
    public virtual CORAch Achievement { get; set; }

    public string ChatId { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Data { get; set; } = string.Empty;
    public override int GetRecordId()
    {
        return Id;
    }

    /// <summary>
    /// Copies every persisted column, Id included, into the history row, so each snapshot holds the
    /// full chat state.
    /// </summary>
    protected override void OnCreateHistory(MSGTeamsChatHistory history)
    {
        history.Id = Id;
        history.AchId = AchId;
        history.ChatId = ChatId;
        history.Title = Title;
        history.Data = Data;
    }
}
