/*
 * Maps AchQuality history rows to the AchQuality_History table. The history base gets the table
 * name, and OnConfigure adds nullable copies of the live columns plus an (Id, Version) index.
 */
using Attain.Storage;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Module.AI.Storage.Mappings;

[StorageExport(typeof(IAIStorageMapping))]
public class AchQualityHistoryMapping : SharedHistoryMapping<AchQualityHistory, int>, IAIStorageMapping
{
    public AchQualityHistoryMapping()
        : base("AchQuality_History")
    {
    }

    protected override void OnConfigure(EntityTypeBuilder<AchQualityHistory> builder)
    {
        base.OnConfigure(builder);

        builder.Property(e => e.AchId)
            .HasColumnName("AchId")
            .IsRequired(false);

        builder.Property(e => e.Factor)
            .HasColumnName("Factor")
            .IsRequired(false);

        builder.Property(e => e.Rating)
            .HasColumnName("Rating")
            .IsRequired(false);

        // Matches the live Assessment cap of 4000 characters, so any value the live column accepts
        // also fits here.
        builder.Property(e => e.Assessment)
            .HasColumnName("Assessment")
            .HasMaxLength(4000)
            .IsUnicode(true)
            .IsRequired(false);

        builder.HasIndex(e => new { e.Id, e.Version })
            .HasDatabaseName("IX_AchQualityHistory_Id_Version");
    }
}
