/*
 * Maps the live AchIndicator entity and gives the base class its name and the Id key selector. It
 * requires a title and a due date, and it configures two collections of link rows that point back
 * to an indicator.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class AchIndicatorMapping : VersionableMapping<AchIndicator>, IAttainStorageMapping
{
    public AchIndicatorMapping() : base("AchIndicator", x => x.Id)
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<AchIndicator> builder)
    {
        Property(e => e.Title).HasColumnName("Title").IsRequired();
        Property(e => e.DueDate).HasColumnName("DueDate").HasColumnType("datetime2").IsRequired();

        // The foreign key is required, so an AchToIndicator or IndicatorToNote row cannot exist
        // without the indicator its IndicatorId names.
        HasMany(e => e.AchToIndicator)
            .WithOne(x => x.Indicator)
            .HasForeignKey(x => x.IndicatorId)
            .IsRequired();

        HasMany(e => e.IndicatorToNote)
            .WithOne(x => x.Indicator)
            .HasForeignKey(x => x.IndicatorId)
            .IsRequired();
    }
}
