/*
 * Maps the history rows for links between a CORAch and an artifact sentence onto the
 * CORAchToArtifactSentence_History table. The columns follow the live sentence link mapping, but
 * every column apart from Id is optional. No relationships are declared.
 */
using Attain.Module.Sources.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.Sources.Storage.Mappings;

[StorageExport(typeof(ISourcesStorageMapping))]
public class CORAchToArtifactSentenceHistoryMapping : SharedHistoryMapping<CORAchToArtifactSentenceHistory, int>, ISourcesStorageMapping
{
    public CORAchToArtifactSentenceHistoryMapping() : base("CORAchToArtifactSentence_History") { }

    protected override void OnConfigure(EntityTypeBuilder<CORAchToArtifactSentenceHistory> builder)
    {
        base.OnConfigure(builder);

        builder.Property(e => e.Id).HasColumnName("Id").IsRequired();

        builder.Property(e => e.AchId).HasColumnName("AchId").IsRequired(false);
        builder.Property(e => e.ArtifactSentenceId).HasColumnName("ArtifactSentenceId").IsRequired(false);
        builder.Property(e => e.SourceId).HasColumnName("SourceId").IsRequired(false);
        builder.Property(e => e.ArtifactId).HasColumnName("ArtifactId").IsRequired(false);
        builder.Property(e => e.Reason).HasColumnName("Reason").IsRequired(false);
        builder.Property(e => e.MatchScore).HasColumnName("MatchScore").IsRequired(false);
        // LinkType and GeneratedBy keep the limits of 50 and 100 characters used by the live
        // mapping, so any value the live table accepts also fits here.
        builder.Property(e => e.LinkType).HasColumnName("LinkType").HasMaxLength(50).IsRequired(false);
        builder.Property(e => e.Confirmed).HasColumnName("Confirmed").IsRequired(false);
        builder.Property(e => e.GeneratedBy).HasColumnName("GeneratedBy").HasMaxLength(100).IsRequired(false);

        // Neither index is unique, so repeated Id or AchId values across history rows are allowed.
        builder.HasIndex(e => e.Id).HasDatabaseName("IX_CORAchToArtifactSentenceHistory_Id");
        builder.HasIndex(e => e.AchId).HasDatabaseName("IX_CORAchToArtifactSentenceHistory_AchId");
    }
}
