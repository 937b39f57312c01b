/*
 * Maps CORAttachmentHistory onto CORAttachment_History through HistoryMapping, which receives the
 * table name and calls OnConfigureHistory for the attachment columns.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAttachmentHistoryMapping : HistoryMapping<CORAttachmentHistory>, IAttainStorageMapping
{
    public CORAttachmentHistoryMapping() : base("CORAttachment_History") { }

    protected override void OnConfigureHistory(EntityTypeBuilder<CORAttachmentHistory> builder)
    {
        // These six columns match the live attachment table, but none is marked required here, so
        // a history row may hold nulls wherever the property types allow them.
        builder.Property(e => e.Title)
               .HasColumnName("Title");

        builder.Property(e => e.DataRef)
               .HasColumnName("DataRef");

        builder.Property(e => e.Link)
               .HasColumnName("Link");

        builder.Property(e => e.Size)
               .HasColumnName("Size");

        builder.Property(e => e.MimeType)
               .HasColumnName("MimeType");

        builder.Property(e => e.TypeRef)
               .HasColumnName("TypeRef");
    }
}
