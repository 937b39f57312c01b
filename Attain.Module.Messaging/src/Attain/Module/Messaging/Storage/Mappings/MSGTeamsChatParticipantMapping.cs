/*
 * Maps chat participants to the MSGTeamsChatParticipant table, keyed by Id. Each row must have a
 * chat and the External and Deleted flags. The account, tenant, user and display name are not
 * marked required.
 */
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Module.Messaging.Storage.Entities;

namespace Attain.Module.Messaging.Storage.Mappings;

[StorageExport(typeof(IMessagingStorageMapping))]
public class MSGTeamsChatParticipantMapping : SharedVersionableMapping<MSGTeamsChatParticipant, int>, IMessagingStorageMapping
{
    public MSGTeamsChatParticipantMapping()
        : base("MSGTeamsChatParticipant", e => e.Id)
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<MSGTeamsChatParticipant> builder)
    {
        base.OnConfigure(builder);

        builder.Property(e => e.TeamsChatId)
            .HasColumnName("TeamsChatId")
            .IsRequired();
        // AccountId is not marked required here, and it gets its own index below for lookups by
        // account.
        builder.Property(e => e.AccountId)
            .HasColumnName("AccountId");

        builder.Property(e => e.External)
            .HasColumnName("External")
            .IsRequired();
        builder.Property(e => e.Data)
            .HasColumnName("Data");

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
            .HasColumnName("Deleted")
            .IsRequired();

        // A user can appear only once per chat, so a lookup by chat and user finds at most one
        // participant.
        builder.HasIndex(e => new { e.TeamsChatId, e.UserId })
            .IsUnique();
        builder.HasIndex(e => e.AccountId);
    }
}
