/*
 * Maps Teams chats to the MSGTeamsChat table, keyed by Id. AchId, ChatId and Title are required,
 * and ChatId and Title have length caps. Data has no cap.
 */
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Module.Messaging.Storage.Entities;

namespace Attain.Module.Messaging.Storage.Mappings;

[StorageExport(typeof(IMessagingStorageMapping))]
public class MSGTeamsChatMapping : SharedVersionableMapping<MSGTeamsChat, int>, IMessagingStorageMapping
{
    public MSGTeamsChatMapping()
        : base("MSGTeamsChat", e => e.Id)
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<MSGTeamsChat> builder)
    {
        base.OnConfigure(builder);

        builder.Property(e => e.AchId)
            .HasColumnName("AchId")
            .IsRequired();

        builder.Property(e => e.ChatId)
            .HasColumnName("ChatId")
            .HasMaxLength(450)
            .IsRequired();

        builder.Property(e => e.Title)
            .HasColumnName("Title")
            .HasMaxLength(500)
            .IsRequired();

        builder.Property(e => e.Data)
            .HasColumnName("Data");

        // 인덱스
        builder.HasIndex(e => e.ChatId)
            .IsUnique();

        // The unique ChatId index above stops two chats from sharing one ChatId, so at most one
        // row can keep the empty default. The AchId index is not unique, so one achievement can
        // own many chats.
        builder.HasIndex(e => e.AchId);
    }
}
