/*
 * Maps SOUArtifact to the SOUArtifact table. Each artifact belongs to one source and records where
 * its content was fetched from, where it is stored, its size and content type, and a hash together
 * with the algorithm that produced it. Its Source relationship cascades, and the access log
 * mapping cascades from artifacts in turn, so deleting a source also removes its artifacts' access
 * logs.
 */
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Sources.Storage.Mappings
{
    [StorageExport(typeof(ISourcesStorageMapping))]
    public class SOUArtifactMapping : SharedVersionableMapping<SOUArtifact, int>, ISourcesStorageMapping
    {
        public SOUArtifactMapping() : base("SOUArtifact", e => e.Id) { }

        protected override void OnConfigure(EntityTypeBuilder<SOUArtifact> builder)
        {
            base.OnConfigure(builder);

            builder.Property(e => e.SourceId).HasColumnName("SourceId").IsRequired();
            builder.Property(e => e.ArtifactType).HasColumnName("ArtifactType").HasMaxLength(50).IsRequired();
            // OriginalUri is the only column here with no IsRequired call, so its nullability
            // follows the property's type.
            builder.Property(e => e.OriginalUri).HasColumnName("OriginalUri").HasMaxLength(2048);
            builder.Property(e => e.StoragePath).HasColumnName("StoragePath").HasMaxLength(512).IsRequired();
            builder.Property(e => e.ContentHash).HasColumnName("ContentHash").HasMaxLength(64).IsRequired();
            builder.Property(e => e.ContentType).HasColumnName("ContentType").HasMaxLength(128).IsRequired();
            builder.Property(e => e.FileSize).HasColumnName("FileSize").IsRequired();
            builder.Property(e => e.RetrievedAt).HasColumnName("RetrievedAt").IsRequired();
            builder.Property(e => e.HashAlgorithm).HasColumnName("HashAlgorithm").HasMaxLength(20).IsRequired();
            builder.Property(e => e.UploadMethod).HasColumnName("UploadMethod").HasMaxLength(50).IsRequired();

            builder.HasOne(e => e.Source)
                   .WithMany(s => s.Artifacts)
                   .HasForeignKey(e => e.SourceId)
                   .OnDelete(DeleteBehavior.Cascade);

            builder.HasIndex(e => e.SourceId).HasDatabaseName("IX_SOUArtifact_SourceId");
            // Not unique, so several artifacts may share a hash; the index serves lookups by hash.
            builder.HasIndex(e => e.ContentHash).HasDatabaseName("IX_SOUArtifact_ContentHash");
        }
    }
}
