/*
 * Maps the help resource entity's binary payload and the columns that describe it, on top of the
 * versionable base mapping. The constructor passes no table name or key, so both come from
 * whatever the base constructor sets when it gets no arguments.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class SYSHelpResourceMapping : VersionableMapping<SYSHelpResource>, IAttainStorageMapping
{
    public SYSHelpResourceMapping()
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<SYSHelpResource> builder)
    {
        // image is the SQL Server large binary type. Because IsRequired makes the column NOT NULL,
        // an empty byte array is stored, while a null Data is rejected by the database.
        builder
            .Property(e => e.Data)
            .HasColumnName("Data")
            .HasColumnType("image")
            .IsRequired();

        builder.Property(e => e.MimeType)
            .HasColumnName("MimeType")
            .IsRequired();

        builder.Property(e => e.Size)
            .HasColumnName("Size")
            .IsRequired();

        builder.Property(e => e.InternalRef)
            .HasColumnName("InternalRef")
            .IsRequired();
    }
}
