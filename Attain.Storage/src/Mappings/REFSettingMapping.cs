/*
 * Maps REFSetting as a versionable entity keyed by Id, with required columns named after their
 * properties and a unique InternalRef.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFSettingMapping : VersionableMapping<REFSetting>, IAttainStorageMapping
{
    public REFSettingMapping()
        : base(DbItems.REFSetting, (e => e.Id))
    {
    }
    protected override void OnConfigureVersionable(EntityTypeBuilder<REFSetting> builder)
    {
        // InternalRef is capped at 256 characters and is also the key of the unique index below.
        builder.Property(e => e.InternalRef).HasColumnName(nameof(REFSetting.InternalRef)).IsRequired().HasMaxLength(256);
        builder.Property(e => e.Title).HasColumnName(nameof(REFSetting.Title)).IsRequired();
        builder.Property(e => e.Value).HasColumnName(nameof(REFSetting.Value)).IsRequired();
        builder.Property(e => e.DataType).HasColumnName(nameof(REFSetting.DataType)).IsRequired();
        // Saving a second setting whose InternalRef equals an existing one fails in the database;
        // migrations know this index by the name IX_SettingInternalId.
        builder.HasIndex(e => e.InternalRef).HasDatabaseName("IX_SettingInternalId").IsUnique();
    }
}
