namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFSupportCategoryMapping : VersionableMapping<REFSupportCategory>
{
    public REFSupportCategoryMapping() : base(DbItems.REFSupportCategory, (e => e.Id)) { }

    protected override void OnConfigureVersionable(EntityTypeBuilder<REFSupportCategory> builder)
    {
        builder.Property(e => e.InternalRef).HasColumnName(nameof(REFSupportCategory.InternalRef))
            .HasMaxLength(20).IsRequired();
        builder.Property(e => e.Title).HasColumnName(nameof(REFSupportCategory.Title)).IsRequired();

        builder.HasIndex(e => e.InternalRef).HasDatabaseName("IX_CatInternalId").IsUnique();
    }
}
