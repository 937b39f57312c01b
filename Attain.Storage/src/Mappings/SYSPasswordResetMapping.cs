/*
 * Maps the live password reset entity to the SYSPasswordReset table, keyed on Id, through the
 * versionable base mapping.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class SYSPasswordResetMapping : VersionableMapping<SYSPasswordReset>, IAttainStorageMapping
{
    public SYSPasswordResetMapping() : base(tableName: "SYSPasswordReset", keyExpression: e => e.Id)
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<SYSPasswordReset> builder)
    {
        builder.Property(e => e.AccountId).HasColumnName("AccountId").IsRequired();
        // Guid alone has no IsRequired call, so its nullability comes from the property's CLR
        // type, while AccountId and Expires are NOT NULL.
        builder.Property(e => e.Guid).HasColumnName("Guid");
        builder.Property(e => e.Expires).HasColumnName("Expires").IsRequired();
    }
}
