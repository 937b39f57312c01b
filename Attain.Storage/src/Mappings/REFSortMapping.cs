/*
 * Maps REFSort as a versionable entity with five required columns named after their properties and
 * a unique InternalRef.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

/// <summary>
/// No constructor is declared, so the base's parameterless constructor runs, and this class passes
/// it no DbItems entry or key selector.
/// </summary>
[StorageExport(typeof(IAttainStorageMapping))]
public class REFSortMapping : VersionableMapping<REFSort>, IAttainStorageMapping
{
    protected override void OnConfigureVersionable(EntityTypeBuilder<REFSort> builder)
    {
        builder.Property(e => e.InternalRef).HasColumnName(nameof(REFSort.InternalRef)).IsRequired();
        builder.Property(e => e.Title).HasColumnName(nameof(REFSort.Title)).IsRequired();
        builder.Property(e => e.Order).HasColumnName(nameof(REFSort.Order)).IsRequired();
        builder.Property(e => e.Active).HasColumnName(nameof(REFSort.Active)).IsRequired();
        builder.Property(e => e.Default).HasColumnName(nameof(REFSort.Default)).IsRequired();
        // InternalRef has no length limit here but must be unique across sorts, which the index
        // IX_SortInternalId enforces.
        builder.HasIndex(e => e.InternalRef).HasDatabaseName("IX_SortInternalId").IsUnique();
    }
}
