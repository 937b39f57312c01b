using System.Diagnostics.CodeAnalysis;
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
public class AchDeliverableToAchTargetHistoryMapping : LinkHistoryMapping<AchDeliverableToAchTargetHistory>, IAttainStorageMapping
{
    public AchDeliverableToAchTargetHistoryMapping() : base("AchDeliverableToAchTarget_History") { }
    protected override void OnConfigureLinkHistory(EntityTypeBuilder<AchDeliverableToAchTargetHistory> builder)
    {
        Property(e => e.DeliverableId).HasColumnName(nameof(AchDeliverableToAchTargetHistory.DeliverableId));
        Property(e => e.TargetId).HasColumnName(nameof(AchDeliverableToAchTargetHistory.TargetId));

    }
}
