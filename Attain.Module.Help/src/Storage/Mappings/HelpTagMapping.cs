/*
 * Maps live help tags to the HelpTag table with Id as key. Title and Slug are both required and
 * capped at 256 characters.
 */
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Help.Storage.Mappings;

[StorageExport(typeof(IHelpStorageMapping))]
public class HelpTagMapping : SharedVersionableMapping<HelpTag>, IHelpStorageMapping
{
    public HelpTagMapping() : base("HelpTag", e => e.Id)
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<HelpTag> builder)
    {
        base.OnConfigure(builder);
        
        // Articles reach tags through CORHelpToTag links rather than a key on this table.
        builder.Property(e => e.Title).HasColumnName(nameof(HelpTag.Title)).HasMaxLength(256).IsRequired();
        builder.Property(e => e.Slug).HasColumnName(nameof(HelpTag.Slug)).HasMaxLength(256).IsRequired();
    }
}
