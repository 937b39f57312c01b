/*
 * Maps REFSignalType as a versionable entity keyed by Id. It sets four required columns named
 * after their properties, length limits on InternalRef and Title, and a unique index on
 * InternalRef.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFSignalTypeMapping : VersionableMapping<REFSignalType>, IAttainStorageMapping
{
    public REFSignalTypeMapping()
        : base(DbItems.REFSignalType, (e => e.Id))
    {
    }

    protected override void OnConfigureVersionable(EntityTypeBuilder<REFSignalType> builder)
    {
        // InternalRef holds at most 50 characters and Title at most 200.
        // REFSignalTypeHistoryMapping uses the same limits, so changing one without the other can
        // leave history columns narrower than the live ones.
        builder.Property(e => e.InternalRef).HasColumnName(nameof(REFSignalType.InternalRef)).HasMaxLength(50)
            .IsRequired();
        builder.Property(e => e.Title).HasColumnName(nameof(REFSignalType.Title)).HasMaxLength(200).IsRequired();
        builder.Property(e => e.Description).HasColumnName(nameof(REFSignalType.Description)).IsRequired();
        builder.Property(e => e.Active).HasColumnName(nameof(REFSignalType.Active)).IsRequired();

        // Two signal types cannot share an InternalRef; the second insert or update fails with a
        // unique-constraint error from the database.
        builder.HasIndex(e => e.InternalRef)
            .HasDatabaseName("UX_REFSignalType_InternalRef")
            .IsUnique();
    }
}
