/*
 * Maps SYSNotifyHistory onto the SYSNotify_History table by handing that name to the
 * HistoryMapping base, and names four columns explicitly; the StorageExport attribute lists it
 * under IAttainStorageMapping.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class SYSNotifyHistoryMapping : HistoryMapping<SYSNotifyHistory>, IAttainStorageMapping
{
    public SYSNotifyHistoryMapping() : base("SYSNotify_History")
    {
    }

    protected override void OnConfigureHistory(EntityTypeBuilder<SYSNotifyHistory> builder)
    {
        // Here each column name equals its property name.
        builder.Property(e => e.InternalRef).HasColumnName("InternalRef");
        builder.Property(e => e.Data).HasColumnName("Data");
        builder.Property(e => e.OccurredAt).HasColumnName("OccurredAt");
        builder.Property(e => e.AchId).HasColumnName("AchId");
    }
}
