/*
 * Maps live AchQuality rows to the AchQuality table. The versionable base gets the table name and
 * Id selector, and OnConfigure requires AchId, Factor and Rating, caps Assessment at 4000
 * characters and links each row to its Ach with cascading delete.
 */
using Attain.Contract.Enums;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.AI.Storage.Mappings;

[StorageExport(typeof(IAIStorageMapping))]
public class AchQualityMapping : SharedVersionableMapping<AchQuality, int>, IAIStorageMapping
{
    public AchQualityMapping()
        : base("AchQuality", e => e.Id)
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<AchQuality> builder)
    {
        base.OnConfigure(builder);

        builder.Property(e => e.AchId)
            .HasColumnName("AchId")
            .IsRequired();

        builder.Property(e => e.Factor)
            .HasColumnName("Factor")
            .IsRequired();

        builder.Property(e => e.Rating)
            .HasColumnName("Rating")
            .IsRequired();

        builder.Property(e => e.Assessment)
            .HasColumnName("Assessment")
            .HasMaxLength(4000)
            .IsUnicode(true);

        builder.HasOne(e => e.Ach)
            .WithMany()
            .HasForeignKey(e => e.AchId)
            .OnDelete(DeleteBehavior.Cascade);

        // Allows at most one row per Ach and Factor: saving a second row with AchId 7 and a Factor
        // already stored for AchId 7 fails with a unique-key violation from the database.
        builder.HasIndex(e => new { e.AchId, e.Factor })
            .IsUnique()
            .HasDatabaseName("IX_AchievementQualityFactor");
    }
}
