using System.Diagnostics.CodeAnalysis;
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
public class AchDeliverableHistoryMapping : HistoryMapping<AchDeliverableHistory>, IAttainStorageMapping
{
    public AchDeliverableHistoryMapping() : base("AchDeliverable_History") { }
    protected override void OnConfigureHistory(EntityTypeBuilder<AchDeliverableHistory> builder)
    {
        Property(e => e.Description).HasColumnName(nameof(AchDeliverableHistory.Description));
        Property(e => e.Conjunction).HasColumnName(nameof(AchDeliverableHistory.Conjunction));
        Property(e => e.Order).HasColumnName(nameof(AchDeliverableHistory.Order));
        Property(e => e.UniqueId).HasColumnName(nameof(AchDeliverableHistory.UniqueId));

    }
}
