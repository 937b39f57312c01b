/*
 * Maps REFTypeToLinkType, which pairs a type with a link type and carries a Default flag. Its
 * constructor passes nothing, so any table name or key comes from the versionable base.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFTypeToLinkTypeMapping : VersionableMapping<REFTypeToLinkType>, IAttainStorageMapping
{
    public REFTypeToLinkTypeMapping() { }

    protected override void OnConfigureVersionable(EntityTypeBuilder<REFTypeToLinkType> builder)
    {
        builder.Property(e => e.TypeId).HasColumnName("TypeId").IsRequired();
        builder.Property(e => e.LinkTypeId).HasColumnName("LinkTypeId").IsRequired();
        builder.Property(e => e.Default).HasColumnName("Default").IsRequired();

        // The unique composite index orders TypeId and then LinkTypeId, both ascending.
        // HasFilter(null) leaves the index unfiltered, so each pair may appear in only one row.
        builder.HasIndex(e => new { e.TypeId, e.LinkTypeId }).HasDatabaseName("IX_TypeToLinkTypeLink")
            .IsUnique(true).HasFilter(null).IsDescending(false, false);
    }
}
