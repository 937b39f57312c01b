/*
 * Maps the live link between a CORAch and an SOUArtifactSentence onto the CORAchToArtifactSentence
 * table, keyed by Id through the base constructor. base.OnConfigure runs before the columns,
 * relationships and indexes below. The history mapping repeats these columns with the same length
 * limits but makes them optional.
 */
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Sources.Storage.Mappings;

[StorageExport(typeof(ISourcesStorageMapping))]
public class CORAchToArtifactSentenceMapping : SharedVersionableMapping<CORAchToArtifactSentence, int>, ISourcesStorageMapping
{
    public CORAchToArtifactSentenceMapping() : base("CORAchToArtifactSentence", e => e.Id) { }

    protected override void OnConfigure(EntityTypeBuilder<CORAchToArtifactSentence> builder)
    {
        base.OnConfigure(builder);

        // AchId, ArtifactSentenceId, SourceId and ArtifactId are all required. Only AchId and
        // ArtifactSentenceId get relationships below.
        builder.Property(e => e.AchId).HasColumnName("AchId").IsRequired();
        builder.Property(e => e.ArtifactSentenceId).HasColumnName("ArtifactSentenceId").IsRequired();
        builder.Property(e => e.SourceId).HasColumnName("SourceId").IsRequired();
        builder.Property(e => e.ArtifactId).HasColumnName("ArtifactId").IsRequired();
        builder.Property(e => e.Reason).HasColumnName("Reason");
        builder.Property(e => e.MatchScore).HasColumnName("MatchScore");
        builder.Property(e => e.LinkType).HasColumnName("LinkType").HasMaxLength(50).IsRequired();
        builder.Property(e => e.Confirmed).HasColumnName("Confirmed").IsRequired();
        builder.Property(e => e.GeneratedBy).HasColumnName("GeneratedBy").HasMaxLength(100);

        // No collection navigation is declared on CORAch. Removing a CORAch cascades to its
        // sentence links.
        builder.HasOne<CORAch>(e => e.Ach)
            .WithMany()
            .HasForeignKey(e => e.AchId)
            .OnDelete(DeleteBehavior.Cascade);

        // Removing an artifact sentence also deletes every link to it.
        builder.HasOne<SOUArtifactSentence>(e => e.ArtifactSentence)
            .WithMany()
            .HasForeignKey(e => e.ArtifactSentenceId)
            .OnDelete(DeleteBehavior.Cascade);

        builder.HasIndex(e => e.AchId).HasDatabaseName("IX_CORAchToArtifactSentence_AchId");
        builder.HasIndex(e => e.ArtifactSentenceId).HasDatabaseName("IX_CORAchToArtifactSentence_ArtifactSentenceId");
        builder.HasIndex(e => e.SourceId).HasDatabaseName("IX_CORAchToArtifactSentence_SourceId");
        // Only one link is allowed per CORAch and sentence pair: a second row with AchId 3 and
        // ArtifactSentenceId 40 is rejected by the database.
        builder.HasIndex(e => new { e.AchId, e.ArtifactSentenceId })
            .IsUnique()
            .HasDatabaseName("IX_CORAchToArtifactSentence_AchId_ArtifactSentenceId");
    }
}
