/*
 * Configures the live CORAttachment table for Entity Framework Core on top of VersionableMapping.
 * It maps six descriptive columns, all NOT NULL, and declares no indexes of its own.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAttachmentMapping : VersionableMapping<CORAttachment>, IAttainStorageMapping
{
    public CORAttachmentMapping() { }

    protected override void OnConfigureVersionable(EntityTypeBuilder<CORAttachment> builder)
    {
        // Every column set up in this method is required, so the NOT NULL columns reject a row
        // that leaves Title, DataRef, Link, Size, MimeType or TypeRef empty of a value.
        builder.Property(e => e.Title)
               .HasColumnName("Title")
               .IsRequired();

        builder.Property(e => e.DataRef)
               .HasColumnName("DataRef")
               .IsRequired();

        builder.Property(e => e.Link)
               .HasColumnName("Link")
               .IsRequired();

        builder.Property(e => e.Size)
               .HasColumnName("Size")
               .IsRequired();

        builder.Property(e => e.MimeType)
               .HasColumnName("MimeType")
               .IsRequired();

        builder.Property(e => e.TypeRef)
               .HasColumnName("TypeRef")
               .IsRequired();
    }
}
