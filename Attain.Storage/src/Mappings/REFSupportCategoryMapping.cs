/*
 * Maps REFSupportCategory as a versionable entity keyed by Id, with a required Title and a
 * required, unique InternalRef of up to 20 characters.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFSupportCategoryMapping : VersionableMapping<REFSupportCategory>, IAttainStorageMapping
{
    public REFSupportCategoryMapping() : base(DbItems.REFSupportCategory, (e => e.Id)) { }

    protected override void OnConfigureVersionable(EntityTypeBuilder<REFSupportCategory> builder)
    {
        builder.Property(e => e.InternalRef).HasColumnName(nameof(REFSupportCategory.InternalRef))
            .HasMaxLength(20).IsRequired();
        builder.Property(e => e.Title).HasColumnName(nameof(REFSupportCategory.Title)).IsRequired();

        // IX_CatInternalId makes InternalRef unique, so adding a category with an existing
        // InternalRef fails when it is saved.
        builder.HasIndex(e => e.InternalRef).HasDatabaseName("IX_CatInternalId").IsUnique();
    }
}
