/*
 * Maps REFSettingHistory for the history base mapping, passing it DbItems.REFSetting_History and
 * adding four columns named after their properties.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class REFSettingHistoryMapping : HistoryMapping<REFSettingHistory>, IAttainStorageMapping
{
    public REFSettingHistoryMapping() : base(DbItems.REFSetting_History) { }

    /// <summary>
    /// Unlike REFSettingMapping, none of these columns call IsRequired or HasMaxLength, so their
    /// nullability and length come from EF Core conventions for each property's type.
    /// </summary>
    protected override void OnConfigureHistory(EntityTypeBuilder<REFSettingHistory> builder)
    {
        builder.Property(e => e.InternalRef).HasColumnName(nameof(REFSettingHistory.InternalRef));
        builder.Property(e => e.Title).HasColumnName(nameof(REFSettingHistory.Title));
        builder.Property(e => e.Value).HasColumnName(nameof(REFSettingHistory.Value));
        builder.Property(e => e.DataType).HasColumnName(nameof(REFSettingHistory.DataType));
    }
}
