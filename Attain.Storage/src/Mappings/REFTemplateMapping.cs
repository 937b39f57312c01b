/*
 * Maps the REFTemplate entity for Entity Framework Core. It passes the REFTemplate table name and
 * an Id key selector to the versionable base, then names the Header and Content columns and a
 * required InternalRef of at most 60 characters.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFTemplateMapping : VersionableMapping<REFTemplate>, IAttainStorageMapping
{
    public REFTemplateMapping() : base("REFTemplate", e => e.Id) { }

    protected override void OnConfigureVersionable(EntityTypeBuilder<REFTemplate> builder)
    {
        builder.Property(e => e.Header).HasColumnName("Header");
        builder.Property(e => e.Content).HasColumnName("Content");
        builder.Property(e => e.InternalRef).HasColumnName("InternalRef")
            .IsRequired().HasMaxLength(60);

        // The unique index makes the database reject a second template whose InternalRef is
        // already stored, and the failure shows up when the change is saved.
        builder.HasIndex(e => e.InternalRef).HasDatabaseName("IX_TemInternalId")
            .IsUnique();
    }
}
