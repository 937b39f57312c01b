/*
 * Maps the SYSNew entity to the SYSNew table, keyed on Id, through the versionable base mapping.
 * AccountId, Title and Receipt are all NOT NULL.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class SYSNewMapping : VersionableMapping<SYSNew>, IAttainStorageMapping
{
    public SYSNewMapping() : base(tableName: "SYSNew", keyExpression: e => e.Id)
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<SYSNew> builder)
    {
        // Because of IsRequired, a null in any of these three properties is rejected by the
        // database on insert or update.
        builder.Property(e => e.AccountId).HasColumnName("AccountId").IsRequired();
        builder.Property(e => e.Title).HasColumnName("Title").IsRequired();
        builder.Property(e => e.Receipt).HasColumnName("Receipt").IsRequired();
    }
}
