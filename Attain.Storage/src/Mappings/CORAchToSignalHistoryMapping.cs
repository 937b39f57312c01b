/*
 * Maps CORAchToSignalHistory onto CORAchToSignal_History via LinkHistoryMapping, which takes the
 * table name and then calls OnConfigureLinkHistory.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class CORAchToSignalHistoryMapping : LinkHistoryMapping<CORAchToSignalHistory>, IAttainStorageMapping
{
    public CORAchToSignalHistoryMapping() : base("CORAchToSignal_History") { }

    protected override void OnConfigureLinkHistory(EntityTypeBuilder<CORAchToSignalHistory> builder)
    {
        // The SignalId and AchId columns carry no IsRequired, so the history table accepts
        // whatever the property types allow.
        builder.Property(e => e.SignalId)
               .HasColumnName("SignalId");

        builder.Property(e => e.AchId)
               .HasColumnName("AchId");
    }
}
