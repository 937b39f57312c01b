/*
 * Maps help versions to the HelpVersion table with Id as key. Articles point at these rows through
 * their nullable AttainVersionId.
 */
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Help.Storage.Mappings;

[StorageExport(typeof(IHelpStorageMapping))]
public class HelpVersionMapping : SharedVersionableMapping<HelpVersion>, IHelpStorageMapping
{
    public HelpVersionMapping() : base("HelpVersion", e => e.Id)
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<HelpVersion> builder)
    {
        base.OnConfigure(builder);
        
        // AttainVersion is required and capped at 256 characters.
        builder.Property(e => e.AttainVersion).HasColumnName(nameof(HelpVersion.AttainVersion)).HasMaxLength(256).IsRequired();
    }
}
