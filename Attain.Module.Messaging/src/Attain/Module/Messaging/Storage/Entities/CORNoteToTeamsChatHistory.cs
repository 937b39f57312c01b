/*
 * History row for a note-to-chat link, keeping both linked ids as plain values.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.Messaging.Storage.Entities;

public class CORNoteToTeamsChatHistory : SharedLinkHistory<int>
{
    public int NoteId { get; set; }
    public int TeamsChatId { get; set; }
}
