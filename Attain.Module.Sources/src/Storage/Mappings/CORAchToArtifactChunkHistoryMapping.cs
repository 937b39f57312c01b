/*
 * Maps the history rows for links between a CORAch and an artifact chunk onto the
 * CORAchToArtifactChunk_History table. base.OnConfigure runs first, then the columns are set. The
 * columns mirror the live link mapping, but every column apart from Id is made optional. No
 * foreign keys are declared, so nothing in the database ties a history row to the rows it refers
 * to.
 */
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Sources.Storage.Mappings;

[StorageExport(typeof(ISourcesStorageMapping))]
public class CORAchToArtifactChunkHistoryMapping : SharedHistoryMapping<CORAchToArtifactChunkHistory, int>, ISourcesStorageMapping
{
    public CORAchToArtifactChunkHistoryMapping() : base("CORAchToArtifactChunk_History") { }

    protected override void OnConfigure(EntityTypeBuilder<CORAchToArtifactChunkHistory> builder)
    {
        base.OnConfigure(builder);

        builder.Property(e => e.Id).HasColumnName("Id").IsRequired();

        builder.Property(e => e.AchId).HasColumnName("AchId").IsRequired(false);
        builder.Property(e => e.ArtifactChunkId).HasColumnName("ArtifactChunkId").IsRequired(false);
        builder.Property(e => e.SourceId).HasColumnName("SourceId").IsRequired(false);
        builder.Property(e => e.ArtifactId).HasColumnName("ArtifactId").IsRequired(false);
        builder.Property(e => e.Reason).HasColumnName("Reason").IsRequired(false);
        builder.Property(e => e.MatchScore).HasColumnName("MatchScore").IsRequired(false);
        builder.Property(e => e.LinkType).HasColumnName("LinkType").HasMaxLength(50).IsRequired(false);
        builder.Property(e => e.Confirmed).HasColumnName("Confirmed").IsRequired(false);
        builder.Property(e => e.GeneratedBy).HasColumnName("GeneratedBy").HasMaxLength(100).IsRequired(false);

        // Neither index is declared unique, so several history rows may share the same Id or
        // AchId, and lookups by either value stay indexed.
        builder.HasIndex(e => e.Id).HasDatabaseName("IX_CORAchToArtifactChunkHistory_Id");
        builder.HasIndex(e => e.AchId).HasDatabaseName("IX_CORAchToArtifactChunkHistory_AchId");
    }
}
