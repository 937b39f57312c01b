using System.Diagnostics.CodeAnalysis;
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
public class AchApproveHistoryMapping : HistoryMapping<AchApproveHistory>, IAttainStorageMapping
{
    public AchApproveHistoryMapping() : base("AchApprove_History") { }
    protected override void OnConfigureHistory(EntityTypeBuilder<AchApproveHistory> builder)
    {
        Property(e => e.AchId).HasColumnName(nameof(AchApproveHistory.AchId));
        Property(e => e.AchHistoryId).HasColumnName(nameof(AchApproveHistory.AchHistoryId));
        Property(e => e.FieldName).HasColumnName(nameof(AchApproveHistory.FieldName));
        Property(e => e.FieldValue).HasColumnName(nameof(AchApproveHistory.FieldValue));
        Property(e => e.ApproveStatus).HasColumnName(nameof(AchApproveHistory.ApproveStatus));

    }
}
