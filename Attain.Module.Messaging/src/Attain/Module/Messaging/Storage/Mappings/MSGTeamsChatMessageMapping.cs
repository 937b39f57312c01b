/*
 * Maps chat messages to the MSGTeamsChatMessage table, keyed by Id. The chat link and the Pinned
 * and Deleted flags are required, and Preview and TeamsMessageId are capped. Indexes support
 * lookups by chat, participant and creation time.
 */
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Module.Messaging.Storage.Entities;

namespace Attain.Module.Messaging.Storage.Mappings;

[StorageExport(typeof(IMessagingStorageMapping))]
public class MSGTeamsChatMessageMapping : SharedVersionableMapping<MSGTeamsChatMessage, int>, IMessagingStorageMapping
{
    public MSGTeamsChatMessageMapping()
        : base("MSGTeamsChatMessage", e => e.Id)
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<MSGTeamsChatMessage> builder)
    {
        base.OnConfigure(builder);

        builder.Property(e => e.TeamsChatId)
            .HasColumnName("TeamsChatId")
            .IsRequired();
        // Left unmarked as required to match the nullable ParticipantId on the entity.
        builder.Property(e => e.ParticipantId)
            .HasColumnName("ParticipantId");

        builder.Property(e => e.Content)
            .HasColumnName("Content");
        builder.Property(e => e.Preview)
            .HasColumnName("Preview")
            .HasMaxLength(1000);
        builder.Property(e => e.Data)
            .HasColumnName("Data");

        builder.Property(e => e.Pinned)
            .HasColumnName("Pinned")
            .IsRequired();

        builder.Property(e => e.TeamsMessageId)
            .HasColumnName("TeamsMessageId")
            .HasMaxLength(450);

        builder.Property(e => e.Deleted)
            .HasColumnName("Deleted")
            .IsRequired();

        // A Teams message id can repeat across chats but only once within a chat. Because the
        // field defaults to empty, a chat can hold only one message without a TeamsMessageId.
        builder.HasIndex(e => new { e.TeamsChatId, e.TeamsMessageId })
            .IsUnique();
        builder.HasIndex(e => e.TeamsChatId);
        builder.HasIndex(e => e.ParticipantId);
        // CreatedAt is not declared on the message, so it comes from the versionable base.
        builder.HasIndex(e => e.CreatedAt);
    }
}
