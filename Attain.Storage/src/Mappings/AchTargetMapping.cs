/*
 * Maps the live AchTarget entity through the versionable base class and requires its title, value,
 * condition reference, unique id and type id.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class AchTargetMapping : VersionableMapping<AchTarget>, IAttainStorageMapping
{
    public AchTargetMapping()
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<AchTarget> builder)
    {
        Property(e => e.Title).HasColumnName("Title").IsRequired();
        // A decimal of 19 digits with 4 after the point, so the largest storable magnitude is
        // 999999999999999.9999.
        Property(e => e.Value).HasColumnName("Value").HasPrecision(19, 4).IsRequired();
        Property(e => e.ConditionRef).HasColumnName("ConditionRef").IsRequired();
        Property(e => e.UniqueId).HasColumnName("UniqueId").IsRequired();
        Property(e => e.TypeId).HasColumnName("TypeId").IsRequired();
    }
}
