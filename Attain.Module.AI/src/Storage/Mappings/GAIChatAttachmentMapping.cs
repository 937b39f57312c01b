/*
 * Configures GAIChatAttachment in Entity Framework Core. After the versionable base setup, it maps
 * the file columns, the nullable results of parsing (content, token count, summary, chunk and
 * image metadata, parse time) and a one-to-many link to extracted images. FileName, ContentType,
 * Size and ImagesIncludedInContext are required; the parse-related columns may stay null.
 */
using Attain.Module.AI;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Attain.Module.AI.Storage.Mappings
{
    [StorageExport(typeof(IAIStorageMapping))]
    public class GAIChatAttachmentMapping : SharedVersionableMapping<GAIChatAttachment, int>, IAIStorageMapping
    {
        public GAIChatAttachmentMapping() : base("GAIChatAttachment", e => e.Id)
        { }

        protected override void OnConfigure(EntityTypeBuilder<GAIChatAttachment> builder)
        {
            base.OnConfigure(builder);

            builder.Property(e => e.FileName).HasColumnName("FileName").HasMaxLength(2048).IsRequired();
            builder.Property(e => e.ContentType).HasColumnName("ContentType").HasMaxLength(256).IsRequired();
            builder.Property(e => e.Data).HasColumnName("Data").IsRequired(false);
            builder.Property(e => e.Size).HasColumnName("Size").IsRequired();
            // nvarchar(max) is a SQL Server column type that removes the length cap, so these long
            // text columns depend on that provider.
            builder.Property(e => e.ParsedContent).HasColumnName("ParsedContent").HasColumnType("nvarchar(max)").IsRequired(false);
            builder.Property(e => e.TokenCount).HasColumnName("TokenCount").IsRequired(false);
            builder.Property(e => e.ContentSummary).HasColumnName("ContentSummary").HasColumnType("nvarchar(max)").IsRequired(false);
            builder.Property(e => e.ChunksMetadata).HasColumnName("ChunksMetadata").HasColumnType("nvarchar(max)").IsRequired(false);
            builder.Property(e => e.ParsedAt).HasColumnName("ParsedAt").IsRequired(false);
            builder.Property(e => e.ExtractedImageCount).HasColumnName("ExtractedImageCount").IsRequired(false);
            builder.Property(e => e.ImagesIncludedInContext).HasColumnName("ImagesIncludedInContext").IsRequired();
            builder.Property(e => e.ImageMetadata).HasColumnName("ImageMetadata").HasColumnType("nvarchar(max)").IsRequired(false);

            // Each image points back through AttachmentId, and deleting an attachment deletes its
            // images. Because GAIChatMessageMapping also cascades from message to attachment,
            // removing a message clears both levels.
            builder.HasMany(e => e.Images)
                .WithOne(e => e.Attachment)
                .HasForeignKey(e => e.AttachmentId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
