/*
 * Configures the live CORAchToInd link table for Entity Framework Core, adding to whatever
 * VersionableMapping sets up before it calls OnConfigureVersionable. The columns match the history
 * mapping, but here the permission columns are required and each AchId and IndId pair may appear
 * only once.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAchToIndMapping : VersionableMapping<CORAchToInd>, IAttainStorageMapping
{
    public CORAchToIndMapping() { }

    protected override void OnConfigureVersionable(EntityTypeBuilder<CORAchToInd> builder)
    {
        builder.Property(e => e.PermissionLevelId)
               .HasColumnName("PermissionLevelId")
               .IsRequired();

        builder.Property(e => e.PermissionLevelMask)
               .HasColumnName("PermissionLevelMask")
               .IsRequired();

        builder.Property(e => e.PermissionMask)
               .HasColumnName("PermissionMask")
               .IsRequired();

        builder.Property(e => e.MinEffort)
               .HasColumnName("MinEffort");

        builder.Property(e => e.MaxEffort)
               .HasColumnName("MaxEffort");

        builder.Property(e => e.Incentive)
               .HasColumnName("Incentive");

        // The index is unique on the pair, so the database rejects a second row with the same
        // AchId and IndId. HasFilter(null) drops any default filter the provider would add, so
        // every row takes part in the check, and both columns sort ascending.
        builder.HasIndex(e => new { e.AchId, e.IndId })
               .IsUnique()
               .HasDatabaseName("IX_AchToIndLink")
               .HasFilter(null)
               .IsDescending(false, false);
    }
}
