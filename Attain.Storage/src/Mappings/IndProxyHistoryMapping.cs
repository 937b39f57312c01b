/*
 * Maps IndProxyHistory through HistoryMapping under the name "IndProxy_History" and lists four
 * properties in OnConfigureHistory.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class IndProxyHistoryMapping() : HistoryMapping<IndProxyHistory>("IndProxy_History"), IAttainStorageMapping
{
    protected override void OnConfigureHistory(EntityTypeBuilder<IndProxyHistory> builder)
    {
        // No column names are given, so each column takes its property's name by EF Core
        // convention.
        builder.Property(e => e.IndId);
        builder.Property(e => e.ProxyIndId);
        builder.Property(e => e.Reports);
        builder.Property(e => e.InheritIndId);
    }
}
