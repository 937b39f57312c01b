/*
 * Maps participant history snapshots to the MSGTeamsChatParticipant_History table. It uses the
 * same columns and length caps as the live participant table, but nothing is marked required and
 * no indexes are added.
 */
using Attain.Module.Messaging.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Messaging.Storage.Mappings;

[StorageExport(typeof(IMessagingStorageMapping))]
public class MSGTeamsChatParticipantHistoryMapping : SharedHistoryMapping<MSGTeamsChatParticipantHistory, int>, IMessagingStorageMapping
{
    public MSGTeamsChatParticipantHistoryMapping()
        : base("MSGTeamsChatParticipant_History")
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<MSGTeamsChatParticipantHistory> builder)
    {
        base.OnConfigure(builder);

        // TeamsChatId and AccountId hold only the ids copied from the participant, and this
        // mapping sets up no relationship for them.
        builder.Property(e => e.TeamsChatId)
            .HasColumnName("TeamsChatId");
        builder.Property(e => e.AccountId)
            .HasColumnName("AccountId");

        builder.Property(e => e.External)
            .HasColumnName("External");
        builder.Property(e => e.Data)
            .HasColumnName("Data");

        // TenantId and UserId share the live table's 450 cap and DisplayName its 500 cap, so
        // copied values fit.
        builder.Property(e => e.TenantId)
            .HasColumnName("TenantId")
            .HasMaxLength(450);

        builder.Property(e => e.UserId)
            .HasColumnName("UserId")
            .HasMaxLength(450);

        builder.Property(e => e.DisplayName)
            .HasColumnName("DisplayName")
            .HasMaxLength(500);

        builder.Property(e => e.Deleted)
            .HasColumnName("Deleted");
    }
}
