/*
 * Maps version snapshots to the HelpVersion_History table. One optional AttainVersion column,
 * capped at 256 characters, is added to the shared history mapping.
 */
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Help.Storage.Mappings;

[StorageExport(typeof(IHelpStorageMapping))]
public class HelpVersionHistoryMapping : SharedHistoryMapping<HelpVersionHistory>, IHelpStorageMapping
{
    public HelpVersionHistoryMapping() : base("HelpVersion_History")
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<HelpVersionHistory> builder)
    {
        base.OnConfigure(builder);
        
        // The 256 limit mirrors the live HelpVersion column, so stored values fit.
        builder.Property(e => e.AttainVersion).HasColumnName(nameof(HelpVersionHistory.AttainVersion)).HasMaxLength(256);
    }
}
