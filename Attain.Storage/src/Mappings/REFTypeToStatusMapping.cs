/*
 * Maps REFTypeToStatus, which pairs a type Id with a status Id. Both are required and the pair is
 * unique, while any table name or key comes from the base's parameterless constructor.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFTypeToStatusMapping : VersionableMapping<REFTypeToStatus>, IAttainStorageMapping
{
    public REFTypeToStatusMapping() { }

    protected override void OnConfigureVersionable(EntityTypeBuilder<REFTypeToStatus> builder)
    {
        builder.Property(e => e.TypeId).HasColumnName("TypeId").IsRequired();
        builder.Property(e => e.StatusId).HasColumnName("StatusId").IsRequired();

        // The index is unfiltered and ascending. Saving TypeId 2 with StatusId 5 twice fails,
        // while 2 with 6 is accepted.
        builder.HasIndex(e => new { e.TypeId, e.StatusId }).HasDatabaseName("IX_TypeToStatusLink")
            .IsUnique(true).HasFilter(null).IsDescending(false, false);
    }
}
