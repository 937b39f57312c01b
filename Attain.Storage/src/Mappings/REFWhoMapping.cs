/*
 * Maps REFWho with a required Title and a required InternalRef of at most 100 characters. Any
 * table name or key comes from the versionable base's parameterless constructor.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFWhoMapping : VersionableMapping<REFWho>, IAttainStorageMapping
{
    public REFWhoMapping() { }

    protected override void OnConfigureVersionable(EntityTypeBuilder<REFWho> builder)
    {
        builder.Property(e => e.InternalRef).HasColumnName("InternalRef")
            .IsRequired().HasMaxLength(100);

        builder.Property(e => e.Title).HasColumnName("Title")
            .IsRequired();

        // No two REFWho rows may share an InternalRef, and a duplicate fails when saved.
        builder.HasIndex(e => e.InternalRef).HasDatabaseName("IX_WhoInternalId")
            .IsUnique();
    }
}
