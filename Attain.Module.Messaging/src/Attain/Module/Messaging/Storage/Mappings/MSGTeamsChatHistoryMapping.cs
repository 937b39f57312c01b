/*
 * Maps history snapshots of Teams chat records onto the MSGTeamsChat_History table, adding the
 * chat's columns after the shared history base has configured its own.
 */
using Attain.Module.Messaging.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Messaging.Storage.Mappings;

[StorageExport(typeof(IMessagingStorageMapping))]
public class MSGTeamsChatHistoryMapping : SharedHistoryMapping<MSGTeamsChatHistory, int>, IMessagingStorageMapping
{
    public MSGTeamsChatHistoryMapping() : base("MSGTeamsChat_History")
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<MSGTeamsChatHistory> builder)
    {
        base.OnConfigure(builder);
        builder.Property(e => e.AchId)
            .HasColumnName("AchId");

        // ChatId is capped at 450 characters and Title at 500, while Data is given no length limit
        // here.
        builder.Property(e => e.ChatId)
            .HasColumnName("ChatId")
            .HasMaxLength(450);

        builder.Property(e => e.Title)
            .HasColumnName("Title")
            .HasMaxLength(500);

        builder.Property(e => e.Data)
            .HasColumnName("Data");
    }
}
