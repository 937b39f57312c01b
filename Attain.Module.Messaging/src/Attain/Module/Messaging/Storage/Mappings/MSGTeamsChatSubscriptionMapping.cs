/*
 * Maps chat subscriptions to the MSGTeamsChatSubscription table, keyed by Id. Each row needs a
 * chat, a SubscriptionId and an Expired flag. ClientState, Data and ExpireDate are not marked
 * required.
 */
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Module.Messaging.Storage.Entities;

namespace Attain.Module.Messaging.Storage.Mappings;

[StorageExport(typeof(IMessagingStorageMapping))]
public class MSGTeamsChatSubscriptionMapping : SharedVersionableMapping<MSGTeamsChatSubscription, int>, IMessagingStorageMapping
{
    public MSGTeamsChatSubscriptionMapping()
        : base("MSGTeamsChatSubscription", e => e.Id)
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<MSGTeamsChatSubscription> builder)
    {
        base.OnConfigure(builder);

        builder.Property(e => e.TeamsChatId)
            .HasColumnName("TeamsChatId")
            .IsRequired();

        builder.Property(e => e.SubscriptionId)
            .HasColumnName("SubscriptionId")
            .HasMaxLength(450)
            .IsRequired();

        builder.Property(e => e.ClientState)
            .HasColumnName("ClientState")
            .HasMaxLength(450);

        builder.Property(e => e.Data)
            .HasColumnName("Data");

        builder.Property(e => e.ExpireDate)
            .HasColumnName("ExpireDate");
        builder.Property(e => e.Expired)
            .HasColumnName("Expired")
            .IsRequired();

        // SubscriptionId is unique across all chats. The plain TeamsChatId index below still lets
        // one chat hold many subscriptions.
        builder.HasIndex(e => e.SubscriptionId)
            .IsUnique();
        builder.HasIndex(e => e.TeamsChatId);
        // ExpireDate leads this composite index, so queries on the date alone, or on the date and
        // Expired together, can use it.
        builder.HasIndex(e => new { e.ExpireDate, e.Expired });
    }
}
