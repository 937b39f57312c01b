/*
 * Maps GAIChatAttachmentImage with Entity Framework Core. It hands its name and the Id key
 * selector to the shared versionable base class, and OnConfigure then adds the image columns after
 * the base configuration.
 */
using Attain.Module.AI;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Attain.Module.AI.Storage.Mappings
{
    [StorageExport(typeof(IAIStorageMapping))]
    public class GAIChatAttachmentImageMapping : SharedVersionableMapping<GAIChatAttachmentImage, int>, IAIStorageMapping
    {
        public GAIChatAttachmentImageMapping() : base("GAIChatAttachmentImage", e => e.Id)
        { }

        protected override void OnConfigure(EntityTypeBuilder<GAIChatAttachmentImage> builder)
        {
            base.OnConfigure(builder);

            // This must be required because it is the foreign key that GAIChatAttachmentMapping
            // uses for the Images relationship. An image row therefore always belongs to one
            // attachment and is removed by cascade along with it.
            builder.Property(e => e.AttachmentId).HasColumnName("AttachmentId").IsRequired();
            builder.Property(e => e.PageNumber).HasColumnName("PageNumber").IsRequired();
            builder.Property(e => e.ImageIndex).HasColumnName("ImageIndex").IsRequired();
            // ImageData, ContentType and Description may be null; every other column here must
            // hold a value.
            builder.Property(e => e.ImageData).HasColumnName("ImageData").IsRequired(false);
            builder.Property(e => e.ContentType).HasColumnName("ContentType").HasMaxLength(256).IsRequired(false);
            builder.Property(e => e.SizeKB).HasColumnName("SizeKB").IsRequired();
            builder.Property(e => e.Description).HasColumnName("Description").IsRequired(false);
            builder.Property(e => e.SentToAI).HasColumnName("SentToAI").IsRequired();
        }
    }
}
