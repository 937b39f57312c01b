/*
 * Maps AchIndicatorHistory under the name AchIndicator_History with the indicator's title and due
 * date, without the required flags that the live mapping sets.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class AchIndicatorHistoryMapping : HistoryMapping<AchIndicatorHistory>, IAttainStorageMapping
{
    public AchIndicatorHistoryMapping() : base("AchIndicator_History") { }

    protected override void OnConfigureHistory(EntityTypeBuilder<AchIndicatorHistory> builder)
    {
        Property(e => e.Title).HasColumnName("Title");
        // Uses datetime2, the same type as the live DueDate column.
        Property(e => e.DueDate).HasColumnName("DueDate").HasColumnType("datetime2");
    }
}
