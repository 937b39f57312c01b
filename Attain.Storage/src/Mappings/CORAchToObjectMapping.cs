/*
 * Configures the live CORAchToObject link table with two separate uniqueness rules: each Guid
 * identifies one row, and each AchId and ObjectId pair appears once. All three columns are NOT
 * NULL.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAchToObjectMapping : VersionableMapping<CORAchToObject>, IAttainStorageMapping
{
    public CORAchToObjectMapping() { }

    protected override void OnConfigureVersionable(EntityTypeBuilder<CORAchToObject> builder)
    {
        builder.Property(e => e.Guid)
               .HasColumnName("Guid")
               .IsRequired();

        builder.Property(e => e.AchId)
               .HasColumnName("AchId")
               .IsRequired();

        builder.Property(e => e.ObjectId)
               .HasColumnName("ObjectId")
               .IsRequired();

        // This is a unique index named IX_Guid, so inserting a second row with an existing Guid
        // fails at the database.
        builder.HasIndex(e => e.Guid)
                .IsUnique()
                .HasDatabaseName("IX_Guid");

        // A row with a new Guid but an existing AchId and ObjectId pair is still rejected, because
        // this second index checks the pair independently of the Guid.
        builder.HasIndex(e => new { e.AchId, e.ObjectId })
               .IsUnique()
               .HasDatabaseName("IX_AchToObjectLink")
               .HasFilter(null)
               .IsDescending(false, false);
    }
}
