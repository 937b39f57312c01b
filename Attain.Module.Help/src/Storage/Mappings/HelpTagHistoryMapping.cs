/*
 * Maps tag snapshots to the HelpTag_History table. It adds optional Title and Slug columns, each
 * capped at 256 characters, on top of the shared history mapping.
 */
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Help.Storage.Mappings;

[StorageExport(typeof(IHelpStorageMapping))]
public class HelpTagHistoryMapping : SharedHistoryMapping<HelpTagHistory>, IHelpStorageMapping
{
    public HelpTagHistoryMapping() : base("HelpTag_History")
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<HelpTagHistory> builder)
    {
        base.OnConfigure(builder);
        
        // The limits match HelpTagMapping, so copied values always fit.
        builder.Property(e => e.Title).HasColumnName(nameof(HelpTagHistory.Title)).HasMaxLength(256);
        builder.Property(e => e.Slug).HasColumnName(nameof(HelpTagHistory.Slug)).HasMaxLength(256);
    }
}
