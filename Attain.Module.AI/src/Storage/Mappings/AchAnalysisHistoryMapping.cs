/*
 * Maps AchAnalysis history rows to the AchAnalysis_History table with Entity Framework Core. The
 * constructor passes the table name to the shared history base, and OnConfigure adds column
 * settings and an (Id, Version) index after the base configuration runs. Every column set here is
 * nullable, unlike the same columns in the live AchAnalysis mapping.
 */
using Attain.Storage;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.AI.Storage.Mappings;

[StorageExport(typeof(IAIStorageMapping))]
public class AchAnalysisHistoryMapping : SharedHistoryMapping<AchAnalysisHistory, int>, IAIStorageMapping
{
    public AchAnalysisHistoryMapping()
        : base("AchAnalysis_History")
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<AchAnalysisHistory> builder)
    {
        // Called first so that the later calls on the same properties override whatever the base
        // sets for them.
        base.OnConfigure(builder);

        builder.Property(e => e.AchId)
            .HasColumnName("AchId")
            .IsRequired(false);

        builder.Property(e => e.Confidence)
            .HasColumnName("Confidence")
            .IsRequired(false);

        builder.Property(e => e.GeneratedBy)
            .HasColumnName("GeneratedBy")
            .HasMaxLength(128)
            .IsUnicode(true)
            .IsRequired(false);

        builder.Property(e => e.Result)
            .HasColumnName("Result")
            .IsUnicode(true)
            .IsRequired(false);

        builder.HasIndex(e => new { e.Id, e.Version })
            .HasDatabaseName("IX_AchAnalysisHistory_Id_Version");
    }
}
