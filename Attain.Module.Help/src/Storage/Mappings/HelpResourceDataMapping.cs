/*
 * Maps raw resource bytes to the HelpResourceData table with Id as key. Only the binary Data
 * column is added beyond the base mapping.
 */
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Help.Storage.Mappings;

[StorageExport(typeof(IHelpStorageMapping))]
public class HelpResourceDataMapping : SharedVersionableMapping<HelpResourceData>, IHelpStorageMapping
{
    public HelpResourceDataMapping() : base("HelpResourceData", e => e.Id)
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<HelpResourceData> builder)
    {
        base.OnConfigure(builder);
        
        // Required SQL Server varbinary(max); HelpResource rows point at these records through
        // their DataId.
        builder.Property(e => e.Data).HasColumnName("Data").HasColumnType("varbinary(max)").IsRequired();
    }
}
