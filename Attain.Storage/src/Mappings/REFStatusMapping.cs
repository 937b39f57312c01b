/*
 * Maps REFStatus as a versionable entity keyed by Id, with eight required columns named after
 * their properties and a unique InternalRef of up to 20 characters.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFStatusMapping : VersionableMapping<REFStatus>, IAttainStorageMapping
{
    public REFStatusMapping()
        : base(DbItems.REFStatus, (e => e.Id))
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<REFStatus> builder)
    {
        // InternalRef is limited to 20 characters, so a longer value does not fit the column;
        // REFStatusHistoryMapping does not map InternalRef at all.
        builder.Property(e => e.InternalRef).HasColumnName(nameof(REFStatus.InternalRef)).HasMaxLength(20).IsRequired();
        builder.Property(e => e.Title).HasColumnName(nameof(REFStatus.Title)).IsRequired();
        builder.Property(e => e.Color).HasColumnName(nameof(REFStatus.Color)).IsRequired();
        builder.Property(e => e.Open).HasColumnName(nameof(REFStatus.Open)).IsRequired();
        builder.Property(e => e.Active).HasColumnName(nameof(REFStatus.Active)).IsRequired();
        builder.Property(e => e.Default).HasColumnName(nameof(REFStatus.Default)).IsRequired();
        builder.Property(e => e.Order).HasColumnName(nameof(REFStatus.Order)).IsRequired();
        // Requires is the one column that REFStatusHistoryMapping also marks required.
        builder.Property(e => e.Requires).HasColumnName(nameof(REFStatus.Requires)).IsRequired();

        // No two statuses may share an InternalRef. Renaming IX_StaInternalId changes the model
        // and needs a migration.
        builder.HasIndex(e => e.InternalRef).HasDatabaseName("IX_StaInternalId").IsUnique();
    }
}
