/*
 * Maps message history snapshots to the MSGTeamsChatMessage_History table. It mirrors the live
 * message columns but marks nothing required and adds no indexes.
 */
using Attain.Module.Messaging.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Messaging.Storage.Mappings;

[StorageExport(typeof(IMessagingStorageMapping))]
public class MSGTeamsChatMessageHistoryMapping : SharedHistoryMapping<MSGTeamsChatMessageHistory, int>, IMessagingStorageMapping
{
    public MSGTeamsChatMessageHistoryMapping()
        : base("MSGTeamsChatMessage_History")
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<MSGTeamsChatMessageHistory> builder)
    {
        base.OnConfigure(builder);

        // The chat and participant ids are nullable and the history type has no navigation
        // properties, so only the copied values are kept.
        builder.Property(e => e.TeamsChatId)
            .HasColumnName("TeamsChatId");
        builder.Property(e => e.ParticipantId)
            .HasColumnName("ParticipantId");

        builder.Property(e => e.Content)
            .HasColumnName("Content");
        // Preview and TeamsMessageId keep the live table's length caps of 1000 and 450, so every
        // value copied from a live row fits in a snapshot.
        builder.Property(e => e.Preview)
            .HasColumnName("Preview")
            .HasMaxLength(1000);
        builder.Property(e => e.Data)
            .HasColumnName("Data");

        builder.Property(e => e.Pinned)
            .HasColumnName("Pinned");

        builder.Property(e => e.TeamsMessageId)
            .HasColumnName("TeamsMessageId")
            .HasMaxLength(450);

        builder.Property(e => e.Deleted)
            .HasColumnName("Deleted");
    }
}
