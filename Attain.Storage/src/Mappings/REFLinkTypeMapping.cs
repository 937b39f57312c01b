/*
 * Configures how Entity Framework Core stores the REFLinkType entity, as one of the mappings
 * exported under IAttainStorageMapping. The constructor passes DbItems.REFLinkType and an Id key
 * selector to the versionable base mapping. The override then adds the entity's own columns and
 * its two subject references.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFLinkTypeMapping : VersionableMapping<REFLinkType>, IAttainStorageMapping
{
    public REFLinkTypeMapping()
        : base(DbItems.REFLinkType, (e => e.Id))
    {
    }

    /// <summary>
    /// Every scalar column here is required and named exactly after its property, so renaming a
    /// property also renames its column in the model and needs a migration.
    /// </summary>
    protected override void OnConfigureVersionable(EntityTypeBuilder<REFLinkType> builder)
    {
        builder.Property(e => e.Title).HasColumnName(nameof(REFLinkType.Title)).IsRequired();
        builder.Property(e => e.Title1).HasColumnName(nameof(REFLinkType.Title1)).IsRequired();
        builder.Property(e => e.LinkedTitle1).HasColumnName(nameof(REFLinkType.LinkedTitle1)).IsRequired();
        builder.Property(e => e.Title2).HasColumnName(nameof(REFLinkType.Title2)).IsRequired();
        builder.Property(e => e.LinkedTitle2).HasColumnName(nameof(REFLinkType.LinkedTitle2)).IsRequired();
        builder.Property(e => e.InternalRef).HasColumnName(nameof(REFLinkType.InternalRef)).IsRequired();
        builder.Property(e => e.Direction).HasColumnName(nameof(REFLinkType.Direction)).IsRequired();
        builder.Property(e => e.Active).HasColumnName(nameof(REFLinkType.Active)).IsRequired();
        builder.Property(e => e.Default).HasColumnName(nameof(REFLinkType.Default)).IsRequired();

        // Subject1 and Subject2 each get their own foreign key with no navigation back from the
        // subject. NoAction means deleting a referenced subject is not cascaded to link types, so
        // the database refuses that delete while any link type still points at it.
        builder
            .HasOne(e => e.Subject1)
            .WithMany()
            .HasForeignKey(e => e.Subject1Id)
            .OnDelete(DeleteBehavior.NoAction);
        builder
            .HasOne(e => e.Subject2)
            .WithMany()
            .HasForeignKey(e => e.Subject2Id)
            .OnDelete(DeleteBehavior.NoAction);
    }
}
