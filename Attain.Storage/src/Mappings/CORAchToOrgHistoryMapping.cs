/*
 * Maps CORAchToOrgHistory onto CORAchToOrg_History. Unlike the other link histories here, it
 * derives from HistoryMapping and overrides OnConfigureHistory instead of OnConfigureLinkHistory.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAchToOrgHistoryMapping : HistoryMapping<CORAchToOrgHistory>, IAttainStorageMapping
{
    public CORAchToOrgHistoryMapping() : base("CORAchToOrg_History") { }

    protected override void OnConfigureHistory(EntityTypeBuilder<CORAchToOrgHistory> builder)
    {
        // Both keys are left without IsRequired, so their nullability follows the property types
        // rather than the NOT NULL rule of the live table.
        builder.Property(e => e.AchId)
               .HasColumnName("AchId");

        builder.Property(e => e.OrgId)
               .HasColumnName("OrgId");
    }
}
