/*
 * Maps snapshots of stored resource bytes to the HelpResourceData_History table. A single binary
 * Data column is added to the shared history mapping.
 */
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Help.Storage.Mappings;

[StorageExport(typeof(IHelpStorageMapping))]
public class HelpResourceDataHistoryMapping : SharedHistoryMapping<HelpResourceDataHistory>, IHelpStorageMapping
{
    public HelpResourceDataHistoryMapping() : base("HelpResourceData_History")
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<HelpResourceDataHistory> builder)
    {
        base.OnConfigure(builder);
        
        // The column name is a literal rather than nameof, and the column type is fixed to SQL
        // Server varbinary(max); it is not required here.
        builder.Property(e => e.Data).HasColumnName("Data").HasColumnType("varbinary(max)");
    }
}
