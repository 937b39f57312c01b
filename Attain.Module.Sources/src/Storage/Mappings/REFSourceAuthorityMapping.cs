/*
 * Maps source authorities onto the REFSourceAuthority table, keyed by Id through the base
 * constructor. Title, InternalRef, Rank and Active are required, and Description is capped at 1000
 * characters.
 */
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Sources.Storage.Mappings;

[StorageExport(typeof(ISourcesStorageMapping))]
public class REFSourceAuthorityMapping : SharedVersionableMapping<REFSourceAuthority, int>, ISourcesStorageMapping
{
    public REFSourceAuthorityMapping() : base("REFSourceAuthority", e => e.Id) { }

    protected override void OnConfigure(EntityTypeBuilder<REFSourceAuthority> builder)
    {
        base.OnConfigure(builder);

        builder.Property(e => e.Title).HasColumnName("Title").HasMaxLength(256).IsRequired();
        builder.Property(e => e.InternalRef).HasColumnName("InternalRef").HasMaxLength(50).IsRequired();
        builder.Property(e => e.Rank).HasColumnName("Rank").IsRequired();
        builder.Property(e => e.Description).HasColumnName("Description").HasMaxLength(1000);
        builder.Property(e => e.Active).HasColumnName("Active").IsRequired();

        // InternalRef must be unique, so two authorities cannot share a reference. The Rank index
        // is not unique and allows ties, such as two authorities that both have Rank 1.
        builder.HasIndex(e => e.InternalRef).IsUnique().HasDatabaseName("IX_REFSourceAuthority_InternalRef");
        builder.HasIndex(e => e.Rank).HasDatabaseName("IX_REFSourceAuthority_Rank");
    }
}
