/*
 * Maps the SYSAlertHistory entity onto SYSAlert_History through the HistoryMapping base and names
 * its AccountId, DeviceId and Count columns; unlike SYSAlertMapping, it sets no required flags, so
 * EF Core takes each column's nullability from its property type.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    /// <summary>
    /// History version: SYSAlert - Entity mapping configuration for alert occurrences (deduplication key + count)
    /// </summary>
    [StorageExport(typeof(IAttainStorageMapping))]
    public class SYSAlertHistoryMapping() : HistoryMapping<SYSAlertHistory>("SYSAlert_History"), IAttainStorageMapping
    {
        protected override void OnConfigureHistory(EntityTypeBuilder<SYSAlertHistory> builder)
        {
            // nameof ties each column name to its property name, so renaming a property also
            // renames the column and needs a schema migration.
            builder.Property(e => e.AccountId).HasColumnName(nameof(SYSAlertHistory.AccountId));
            builder.Property(e => e.DeviceId).HasColumnName(nameof(SYSAlertHistory.DeviceId));
            builder.Property(e => e.Count).HasColumnName(nameof(SYSAlertHistory.Count));
        }
    }
}
