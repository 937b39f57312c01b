/*
 * Configures the live org link table on top of VersionableMapping. AchId and OrgId are NOT NULL
 * and together unique.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAchToOrgMapping : VersionableMapping<CORAchToOrg>, IAttainStorageMapping
{
    public CORAchToOrgMapping() { }

    protected override void OnConfigureVersionable(EntityTypeBuilder<CORAchToOrg> builder)
    {
        builder.Property(e => e.AchId)
               .HasColumnName("AchId")
               .IsRequired();

        builder.Property(e => e.OrgId)
               .HasColumnName("OrgId")
               .IsRequired();

        // With HasFilter(null) the unique index has no filter, so inserting an AchId and OrgId
        // pair that already exists fails whatever the other columns hold.
        builder.HasIndex(e => new { e.AchId, e.OrgId })
               .IsUnique()
               .HasDatabaseName("IX_AchToOrgLink")
               .HasFilter(null)
               .IsDescending(false, false);
    }
}
