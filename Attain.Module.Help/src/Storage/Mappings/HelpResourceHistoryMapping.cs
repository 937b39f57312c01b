/*
 * Maps resource metadata snapshots to the HelpResource_History table. It adds the title, type,
 * size, MIME type, link and data key columns, and only DataId is required.
 */
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Help.Storage.Mappings;

[StorageExport(typeof(IHelpStorageMapping))]
public class HelpResourceHistoryMapping : SharedHistoryMapping<HelpResourceHistory>, IHelpStorageMapping
{
    public HelpResourceHistoryMapping() : base("HelpResource_History")
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<HelpResourceHistory> builder)
    {
        base.OnConfigure(builder);
        
        // Title and Link keep the live limits of 256 and 2048, so values copied from the live row
        // fit.
        builder.Property(e => e.Title).HasColumnName(nameof(HelpResourceHistory.Title)).HasMaxLength(256);
        builder.Property(e => e.Type).HasColumnName(nameof(HelpResourceHistory.Type));
        builder.Property(e => e.Size).HasColumnName(nameof(HelpResourceHistory.Size));
        builder.Property(e => e.MimeType).HasColumnName(nameof(HelpResourceHistory.MimeType));
        builder.Property(e => e.Link).HasColumnName(nameof(HelpResourceHistory.Link)).HasMaxLength(2048);
        // DataId is the one required column in this history table, so every snapshot must name a
        // data record.
        builder.Property(e => e.DataId).HasColumnName(nameof(HelpResourceHistory.DataId)).IsRequired();
    }
}
