/*
 * Maps category history snapshots to the HelpCategory_History table. It adds the title, slug,
 * special flag and description columns to the shared history mapping, with none of them required.
 */
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Help.Storage.Mappings;

[StorageExport(typeof(IHelpStorageMapping))]
public class HelpCategoryHistoryMapping : SharedHistoryMapping<HelpCategoryHistory>, IHelpStorageMapping
{
    public HelpCategoryHistoryMapping() : base("HelpCategory_History")
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<HelpCategoryHistory> builder)
    {
        base.OnConfigure(builder);
        
        // The 256 limits mirror HelpCategoryMapping, so every live value fits into a snapshot.
        builder.Property(e => e.Title).HasColumnName(nameof(HelpCategoryHistory.Title)).HasMaxLength(256);
        builder.Property(e => e.Slug).HasColumnName(nameof(HelpCategoryHistory.Slug)).HasMaxLength(256);
        // Special is required on the live table but left optional here.
        builder.Property(e => e.Special).HasColumnName(nameof(HelpCategoryHistory.Special));
        builder.Property(e => e.Description).HasColumnName(nameof(HelpCategoryHistory.Description));
    }
}
