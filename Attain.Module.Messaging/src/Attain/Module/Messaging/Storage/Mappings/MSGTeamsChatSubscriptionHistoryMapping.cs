/*
 * Maps subscription history snapshots to the MSGTeamsChatSubscription_History table. It keeps the
 * live columns and length caps but marks nothing required and adds no indexes.
 */
using Attain.Module.Messaging.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Messaging.Storage.Mappings;

[StorageExport(typeof(IMessagingStorageMapping))]
public class MSGTeamsChatSubscriptionHistoryMapping : SharedHistoryMapping<MSGTeamsChatSubscriptionHistory, int>, IMessagingStorageMapping
{
    public MSGTeamsChatSubscriptionHistoryMapping()
        : base("MSGTeamsChatSubscription_History")
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<MSGTeamsChatSubscriptionHistory> builder)
    {
        base.OnConfigure(builder);

        builder.Property(e => e.TeamsChatId)
            .HasColumnName("TeamsChatId");

        // SubscriptionId and ClientState keep the live table's 450 cap, so copied values fit.
        builder.Property(e => e.SubscriptionId)
            .HasColumnName("SubscriptionId")
            .HasMaxLength(450);

        builder.Property(e => e.ClientState)
            .HasColumnName("ClientState")
            .HasMaxLength(450);

        builder.Property(e => e.Data)
            .HasColumnName("Data");

        // ExpireDate and Expired are not marked required here, unlike Expired on the live table.
        builder.Property(e => e.ExpireDate)
            .HasColumnName("ExpireDate");

        builder.Property(e => e.Expired)
            .HasColumnName("Expired");
    }
}
