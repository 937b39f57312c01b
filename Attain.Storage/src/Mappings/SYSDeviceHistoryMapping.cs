/*
 * Maps SYSDeviceHistory onto SYSDevice_History, naming the Token, Type and SynchronizedAt columns
 * after their properties and leaving nullability to EF Core conventions.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    /// <summary>
    /// History version: SYSDevice - Entity mapping configuration for trusted devices
    /// </summary>
    [StorageExport(typeof(IAttainStorageMapping))]
    public class SYSDeviceHistoryMapping() : HistoryMapping<SYSDeviceHistory>("SYSDevice_History"), IAttainStorageMapping
    {
        protected override void OnConfigureHistory(EntityTypeBuilder<SYSDeviceHistory> builder)
        {
            builder.Property(e => e.Token).HasColumnName(nameof(SYSDeviceHistory.Token));
            builder.Property(e => e.Type).HasColumnName(nameof(SYSDeviceHistory.Type));
            // datetime2 matches the SYSDevice table's SynchronizedAt column, so both tables store
            // the value with the same SQL Server type, range and precision.
            builder.Property(e => e.SynchronizedAt)
                .HasColumnName(nameof(SYSDeviceHistory.SynchronizedAt))
                .HasColumnType("datetime2");
        }
    }
}
