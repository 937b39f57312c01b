/*
 * Configures the Entity Framework Core model for GAIChatAttachmentImageHistory. The constructor
 * passes the name GAIChatAttachmentImage_History to the shared history base class, and OnConfigure
 * runs the base setup before it maps each image column. Every column here is optional, unlike
 * GAIChatAttachmentImageMapping, where AttachmentId, PageNumber, ImageIndex, SizeKB and SentToAI
 * are required.
 */
using Attain.Module.AI;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Attain.Module.AI.Storage.Mappings
{
    [StorageExport(typeof(IAIStorageMapping))]
    public class GAIChatAttachmentImageHistoryMapping : SharedHistoryMapping<GAIChatAttachmentImageHistory, int>, IAIStorageMapping
    {
        public GAIChatAttachmentImageHistoryMapping() : base("GAIChatAttachmentImage_History")
        { }

        protected override void OnConfigure(EntityTypeBuilder<GAIChatAttachmentImageHistory> builder)
        {
            // Base setup runs first, so any setting below for the same property replaces the base
            // one, because the later fluent call wins.
            base.OnConfigure(builder);

            builder.Property(e => e.AttachmentId).HasColumnName("AttachmentId").IsRequired(false);
            builder.Property(e => e.PageNumber).HasColumnName("PageNumber").IsRequired(false);
            builder.Property(e => e.ImageIndex).HasColumnName("ImageIndex").IsRequired(false);
            builder.Property(e => e.ImageData).HasColumnName("ImageData").IsRequired(false);
            builder.Property(e => e.ContentType).HasColumnName("ContentType").HasMaxLength(256).IsRequired(false);
            builder.Property(e => e.SizeKB).HasColumnName("SizeKB").IsRequired(false);
            builder.Property(e => e.Description).HasColumnName("Description").IsRequired(false);
            builder.Property(e => e.SentToAI).HasColumnName("SentToAI").IsRequired(false);
        }
    }
}
