/*
 * Maps SOUArtifactSentence to its table in the same way as the chunk mapping, except that each row
 * is located by a paragraph number and a sentence number instead of a single index. Sentences hang
 * off an ArtifactText through ArtifactTextId, fill its Sentences collection and are deleted along
 * with it.
 */
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Sources.Storage.Mappings
{
    [StorageExport(typeof(ISourcesStorageMapping))]
    public class SOUArtifactSentenceMapping : SharedVersionableMapping<SOUArtifactSentence, int>, ISourcesStorageMapping
    {
        public SOUArtifactSentenceMapping() : base("SOUArtifactSentence", e => e.Id) { }

        protected override void OnConfigure(EntityTypeBuilder<SOUArtifactSentence> builder)
        {
            base.OnConfigure(builder);

            builder.Property(e => e.ArtifactTextId).HasColumnName("ArtifactTextId").IsRequired();
            builder.Property(e => e.ParagraphNumber).HasColumnName("ParagraphNumber").IsRequired();
            builder.Property(e => e.SentenceNumber).HasColumnName("SentenceNumber").IsRequired();
            builder.Property(e => e.Text).HasColumnName("Text").IsRequired();
            builder.Property(e => e.StartChar).HasColumnName("StartChar").IsRequired();
            builder.Property(e => e.EndChar).HasColumnName("EndChar").IsRequired();
            // Embedding and TokenCount have no IsRequired call, so their nullability follows the
            // property types.
            builder.Property(e => e.Embedding).HasColumnName("Embedding");
            builder.Property(e => e.TokenCount).HasColumnName("TokenCount");

            builder.HasOne(e => e.ArtifactText)
                   .WithMany(t => t.Sentences)
                   .HasForeignKey(e => e.ArtifactTextId)
                   .OnDelete(DeleteBehavior.Cascade);

            // Not unique. Rows are ordered by text, then paragraph, then sentence, which matches a
            // read of one text in order.
            builder.HasIndex(e => new { e.ArtifactTextId, e.ParagraphNumber, e.SentenceNumber })
                   .HasDatabaseName("IX_SOUArtifactSentence_ArtifactTextId_ParagraphNumber_SentenceNumber");
        }
    }
}
