/*
 * Maps live help categories to the HelpCategory table with Id as key. The title, slug and special
 * flag are required, while the description is optional.
 */
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Help.Storage.Mappings;

[StorageExport(typeof(IHelpStorageMapping))]
public class HelpCategoryMapping : SharedVersionableMapping<HelpCategory>, IHelpStorageMapping
{
    public HelpCategoryMapping() : base("HelpCategory", e => e.Id)
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<HelpCategory> builder)
    {
        base.OnConfigure(builder);
        
        // Title and Slug are capped at 256 characters and cannot be null.
        builder.Property(e => e.Title).HasColumnName(nameof(HelpCategory.Title)).HasMaxLength(256).IsRequired();
        builder.Property(e => e.Slug).HasColumnName(nameof(HelpCategory.Slug)).HasMaxLength(256).IsRequired();
        // Special is required; Description below has neither a length limit nor a required flag.
        builder.Property(e => e.Special).HasColumnName(nameof(HelpCategory.Special)).IsRequired();
        builder.Property(e => e.Description).HasColumnName(nameof(HelpCategory.Description));
    }
}
