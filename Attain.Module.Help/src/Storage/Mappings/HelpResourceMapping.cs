/*
 * Maps live resource metadata to the HelpResource table with Id as key. Every configured column is
 * required, and the bytes live separately in HelpResourceData and are referenced by DataId.
 */
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Help.Storage.Mappings;

[StorageExport(typeof(IHelpStorageMapping))]
public class HelpResourceMapping : SharedVersionableMapping<HelpResource>, IHelpStorageMapping
{
    public HelpResourceMapping() : base("HelpResource", e => e.Id)
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<HelpResource> builder)
    {
        base.OnConfigure(builder);
        
        // Title is capped at 256 characters, and Type, Size and MimeType cannot be null.
        builder.Property(e => e.Title).HasColumnName(nameof(HelpResource.Title)).HasMaxLength(256).IsRequired();
        builder.Property(e => e.Type).HasColumnName(nameof(HelpResource.Type)).IsRequired();
        builder.Property(e => e.Size).HasColumnName(nameof(HelpResource.Size)).IsRequired();
        builder.Property(e => e.MimeType).HasColumnName(nameof(HelpResource.MimeType)).IsRequired();
        // Link is required and capped at 2048 characters, so a resource without a link cannot be
        // saved.
        builder.Property(e => e.Link).HasColumnName(nameof(HelpResource.Link)).HasMaxLength(2048).IsRequired();
        // DataId is required, so each resource has to name its data record.
        builder.Property(e => e.DataId).HasColumnName(nameof(HelpResource.DataId)).IsRequired();
    }
}
