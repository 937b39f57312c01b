/*
 * Maps GAIChatAttachment history rows to the GAIChatAttachment_History table with Entity Framework
 * Core. Every column is nullable; FileName and ContentType are capped at 2048 and 256 characters,
 * while ParsedContent, ContentSummary, ChunksMetadata and ImageMetadata are declared
 * nvarchar(max). No relationships or indexes are declared, so this mapping adds no database
 * constraint tying these rows to message rows.
 */
using Attain.Storage;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.AI.Storage.Mappings;

[StorageExport(typeof(IAIStorageMapping))]
public class GAIChatAttachmentHistoryMapping : SharedHistoryMapping<GAIChatAttachmentHistory, int>, IAIStorageMapping
{
    public GAIChatAttachmentHistoryMapping()
        : base("GAIChatAttachment_History")
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<GAIChatAttachmentHistory> builder)
    {
        base.OnConfigure(builder);

        builder.Property(e => e.MessageId)
            .HasColumnName("MessageId")
            .IsRequired(false);

        builder.Property(e => e.FileName)
            .HasColumnName("FileName")
            .HasMaxLength(2048)
            .IsRequired(false);

        builder.Property(e => e.ContentType)
            .HasColumnName("ContentType")
            .HasMaxLength(256)
            .IsRequired(false);

        // No length or column type is given, so the provider's default mapping for the property's
        // type applies.
        builder.Property(e => e.Data)
            .HasColumnName("Data")
            .IsRequired(false);

        builder.Property(e => e.Size)
            .HasColumnName("Size")
            .IsRequired(false);

        // This and the other nvarchar(max) columns hold text of any length, but none of them can
        // serve as an index key column on SQL Server.
        builder.Property(e => e.ParsedContent)
            .HasColumnName("ParsedContent")
            .HasColumnType("nvarchar(max)")
            .IsRequired(false);

        builder.Property(e => e.TokenCount)
            .HasColumnName("TokenCount")
            .IsRequired(false);

        builder.Property(e => e.ContentSummary)
            .HasColumnName("ContentSummary")
            .HasColumnType("nvarchar(max)")
            .IsRequired(false);

        builder.Property(e => e.ChunksMetadata)
            .HasColumnName("ChunksMetadata")
            .HasColumnType("nvarchar(max)")
            .IsRequired(false);

        // No column type is given here, unlike the datetime2 columns in the action and access-log
        // mappings, so the provider default for the property's type is used.
        builder.Property(e => e.ParsedAt)
            .HasColumnName("ParsedAt")
            .IsRequired(false);

        builder.Property(e => e.ExtractedImageCount)
            .HasColumnName("ExtractedImageCount")
            .IsRequired(false);

        builder.Property(e => e.ImagesIncludedInContext)
            .HasColumnName("ImagesIncludedInContext")
            .IsRequired(false);

        builder.Property(e => e.ImageMetadata)
            .HasColumnName("ImageMetadata")
            .HasColumnType("nvarchar(max)")
            .IsRequired(false);
    }
}
