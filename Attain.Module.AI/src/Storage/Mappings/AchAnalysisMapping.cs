/*
 * Maps live AchAnalysis rows to the AchAnalysis table. The versionable base gets the table name
 * and the Id selector, and OnConfigure requires AchId and Confidence, caps GeneratedBy at 128
 * Unicode characters and ties each row to its Ach.
 */
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.AI.Storage.Mappings;

[StorageExport(typeof(IAIStorageMapping))]
public class AchAnalysisMapping : SharedVersionableMapping<AchAnalysis, int>, IAIStorageMapping
{
    public AchAnalysisMapping()
        : base("AchAnalysis", e => e.Id)
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<AchAnalysis> builder)
    {
        base.OnConfigure(builder);

        builder.Property(e => e.AchId)
            .HasColumnName("AchId")
            .IsRequired();

        builder.Property(e => e.Confidence)
            .HasColumnName("Confidence")
            .IsRequired();

        builder.Property(e => e.GeneratedBy)
            .HasColumnName("GeneratedBy")
            .HasMaxLength(128)
            .IsUnicode(true);

        // No maximum length is set, so Result is stored as unbounded Unicode text.
        builder.Property(e => e.Result)
            .HasColumnName("Result")
            .IsUnicode(true);

        // Each analysis points to one Ach, with no collection declared on the Ach side; deleting
        // an Ach deletes its analyses through the cascade.
        builder.HasOne(e => e.Ach)
            .WithMany()
            .HasForeignKey(e => e.AchId)
            .OnDelete(DeleteBehavior.Cascade);

        builder.HasIndex(e => e.AchId)
            .HasDatabaseName("IX_AchAnalysis_AchId");
    }
}
