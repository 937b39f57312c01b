/*
 * Maps history rows for note-to-Teams-chat links onto the CORNoteToTeamsChat_History table, adding
 * the NoteId and TeamsChatId columns after the shared history base has configured its common
 * columns.
 */
using Attain.Module.Messaging.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Messaging.Storage.Mappings;

[StorageExport(typeof(IMessagingStorageMapping))]
public class CORNoteToTeamsChatHistoryMapping : SharedHistoryMapping<CORNoteToTeamsChatHistory, int>, IMessagingStorageMapping
{
    public CORNoteToTeamsChatHistoryMapping() : base("CORNoteToTeamsChat_History")
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<CORNoteToTeamsChatHistory> builder)
    {
        // The base call runs first so the inherited history columns are set up before the link
        // columns are added.
        base.OnConfigure(builder);

        builder.Property(e => e.NoteId)
            .HasColumnName("NoteId");

        builder.Property(e => e.TeamsChatId)
            .HasColumnName("TeamsChatId");
    }
}
