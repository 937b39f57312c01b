/*
 * Links one note to one Teams chat by their id pair, with navigation properties for both ends. The
 * history override copies both ids into each history row the base class hands it.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Entities;

namespace Attain.Module.Messaging.Storage.Entities;

public class CORNoteToTeamsChat : SharedLinkWithHistory<CORNoteToTeamsChatHistory, int>
{
    [ForeignKey(nameof(Note))] 
    public int NoteId { get; set; }
    public virtual CORNote Note { get; set; }

    [ForeignKey(nameof(TeamsChat))]
    public int TeamsChatId { get; set; }
    public virtual MSGTeamsChat TeamsChat { get; set; }

    protected override void OnCreateLinkHistory(CORNoteToTeamsChatHistory history)
    {
        history.NoteId = NoteId;
        history.TeamsChatId = TeamsChatId;
    }
}
