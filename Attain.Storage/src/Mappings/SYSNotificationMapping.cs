/*
 * Maps the live notification entity to the SYSNotification table, keyed on Id, through the
 * versionable base mapping, with all four columns NOT NULL. Its history counterpart declares the
 * identical column set, also required.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[Export(typeof(IAttainStorageMapping))]
public class SYSNotificationMapping : VersionableMapping<SYSNotification>, IAttainStorageMapping
{
    public SYSNotificationMapping() : base(tableName: "SYSNotification", keyExpression: e => e.Id)
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<SYSNotification> builder)
    {
        // Column names equal the property names. The explicit HasColumnName calls pin those names,
        // so renaming a property does not change the schema.
        builder.Property(e => e.IndId).HasColumnName("IndId").IsRequired();
        builder.Property(e => e.InternalRef).HasColumnName("InternalRef").IsRequired();
        builder.Property(e => e.Count).HasColumnName("Count").IsRequired();
        builder.Property(e => e.Date).HasColumnName("Date").IsRequired();
    }
}
