/*
 * Maps the link between a note and a Teams chat onto the CORNoteToTeamsChat table, keyed by Id
 * through the shared versionable base. A unique index on NoteId and TeamsChatId allows each note
 * and chat pair only once.
 */
using Attain.Module.Messaging.Storage.Entities;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Messaging.Storage.Mappings;

[StorageExport(typeof(IMessagingStorageMapping))]
public class CORNoteToTeamsChatMapping : SharedVersionableMapping<CORNoteToTeamsChat, int>, IMessagingStorageMapping
{
    public CORNoteToTeamsChatMapping() : base("CORNoteToTeamsChat", e => e.Id)
    {

    }

    protected override void OnConfigure(EntityTypeBuilder<CORNoteToTeamsChat> builder)
    {
        base.OnConfigure(builder);

        builder.Property(e => e.NoteId)
            .HasColumnName("NoteId")
            .IsRequired();

        builder.Property(e => e.TeamsChatId)
            .HasColumnName("TeamsChatId")
            .IsRequired();

        // Both foreign keys cascade, so deleting either the note or the chat row also deletes its
        // link rows. WithMany() is empty, so neither CORNote nor MSGTeamsChat gets a collection of
        // links.
        builder.HasOne<CORNote>(e => e.Note)
            .WithMany()
            .HasForeignKey(e => e.NoteId)
            .OnDelete(DeleteBehavior.Cascade);

        builder.HasOne<MSGTeamsChat>(e => e.TeamsChat)
            .WithMany()
            .HasForeignKey(e => e.TeamsChatId)
            .OnDelete(DeleteBehavior.Cascade);

        // Indexes
        builder
            .HasIndex(e => new { e.NoteId, e.TeamsChatId })
            .HasDatabaseName("IX_NoteToTeamsChatLink")
            .IsUnique();
    }
}
