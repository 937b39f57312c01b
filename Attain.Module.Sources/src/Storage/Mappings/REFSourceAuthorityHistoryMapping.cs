/*
 * Maps history rows of source authorities onto the REFSourceAuthority_History table. It has the
 * same columns and length limits as the live mapping, but every column apart from Id is optional.
 */
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Sources.Storage.Mappings;

[StorageExport(typeof(ISourcesStorageMapping))]
public class REFSourceAuthorityHistoryMapping : SharedHistoryMapping<REFSourceAuthorityHistory, int>, ISourcesStorageMapping
{
    public REFSourceAuthorityHistoryMapping() : base("REFSourceAuthority_History") { }

    protected override void OnConfigure(EntityTypeBuilder<REFSourceAuthorityHistory> builder)
    {
        base.OnConfigure(builder);

        builder.Property(e => e.Id).HasColumnName("Id").IsRequired();

        builder.Property(e => e.Title).HasColumnName("Title").HasMaxLength(256).IsRequired(false);
        builder.Property(e => e.InternalRef).HasColumnName("InternalRef").HasMaxLength(50).IsRequired(false);
        // Rank is optional here as well. No index is declared on InternalRef, so nothing in this
        // mapping stops history rows from repeating a value.
        builder.Property(e => e.Rank).HasColumnName("Rank").IsRequired(false);
        builder.Property(e => e.Description).HasColumnName("Description").HasMaxLength(1000).IsRequired(false);
        builder.Property(e => e.Active).HasColumnName("Active").IsRequired(false);
    }
}
