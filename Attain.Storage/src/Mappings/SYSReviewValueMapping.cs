/*
 * Maps the live review value entity through the versionable base with its default table and key.
 * Value and FieldId are both NOT NULL.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class SYSReviewValueMapping : VersionableMapping<SYSReviewValue>, IAttainStorageMapping
{
    public SYSReviewValueMapping()
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<SYSReviewValue> builder)
    {
        builder.Property(e => e.Value).HasColumnName("Value").IsRequired();
        // The foreign key from FieldId to the review field is configured in the review field
        // mapping, not here.
        builder.Property(e => e.FieldId).HasColumnName("FieldId").IsRequired();
    }
}
