/*
 * Maps the live review field entity and its one-to-many link to review values. The constructor
 * passes no table name or key, leaving both to the base constructor's defaults.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class SYSReviewFieldMapping : VersionableMapping<SYSReviewField>, IAttainStorageMapping
{
    public SYSReviewFieldMapping()
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<SYSReviewField> builder)
    {
        builder.Property(e => e.InternalRef).HasColumnName("InternalRef").IsRequired();
        builder.Property(e => e.Title).HasColumnName("Title").IsRequired();
        builder.Property(e => e.Type).HasColumnName("Type").IsRequired();
        // On insert, EF Core omits a bool that still holds its CLR default false, so the database
        // default true is stored instead. Reusable below behaves the same way.
        builder.Property(e => e.Active).HasDefaultValue(true).HasColumnName("Active").IsRequired();
        builder.Property(e => e.Target).HasColumnName("Target");
        builder.Property(e => e.Reusable).HasDefaultValue(true).HasColumnName("Reusable").IsRequired();
        builder.Property(e => e.Order).HasColumnName("Order").IsRequired();

        // The relationship is configured from this side, so the review value mapping only maps the
        // FieldId column. Because the relationship is required, EF Core by convention cascades
        // deletes from a field to its values.
        builder
            .HasMany(e => e.Values)
            .WithOne(x => x.Field)
            .HasForeignKey(x => x.FieldId)
            .IsRequired();
    }
}
