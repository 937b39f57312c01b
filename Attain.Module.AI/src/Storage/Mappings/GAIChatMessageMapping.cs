/*
 * Configures GAIChatMessage on the versionable base, keyed on Id, and declares its two dependent
 * collections: attachments and tool calls. Role (up to 50 characters), Content and Timestamp are
 * required.
 */
using Attain.Module.AI;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Attain.Module.AI.Storage.Mappings
{
    [StorageExport(typeof(IAIStorageMapping))]
    public class GAIChatMessageMapping : SharedVersionableMapping<GAIChatMessage, int>, IAIStorageMapping
    {
        public GAIChatMessageMapping() : base("GAIChatMessage", e => e.Id)
        { }

        protected override void OnConfigure(EntityTypeBuilder<GAIChatMessage> builder)
        {
            base.OnConfigure(builder);

            builder.Property(e => e.Role).HasColumnName("Role").HasMaxLength(50).IsRequired();
            builder.Property(e => e.Content).HasColumnName("Content").IsRequired();
            builder.Property(e => e.Timestamp).HasColumnName("Timestamp").IsRequired();

            // Both relationships use MessageId as the foreign key and cascade, so deleting a
            // message also deletes its attachments and tool calls. Attachments then cascade to
            // their images through GAIChatAttachmentMapping.
            builder.HasMany(e => e.Attachments)
                .WithOne(e => e.Message)
                .HasForeignKey(e => e.MessageId)
                .OnDelete(DeleteBehavior.Cascade);

            builder.HasMany(e => e.ToolCalls)
                .WithOne(e => e.Message)
                .HasForeignKey(e => e.MessageId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
