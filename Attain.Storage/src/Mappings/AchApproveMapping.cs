using System.Diagnostics.CodeAnalysis;
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
public class AchApproveMapping : VersionableMapping<AchApprove>, IAttainStorageMapping
{
    protected override void OnConfigureVersionable(EntityTypeBuilder<AchApprove> builder)
    {
        Property(e => e.AchId).HasColumnName(nameof(AchApprove.AchId)).IsRequired(true);
        Property(e => e.AchHistoryVersion).HasColumnName(nameof(AchApprove.AchHistoryVersion)).IsRequired(true);
        Property(e => e.FieldName).HasColumnName(nameof(AchApprove.FieldName)).IsRequired(true);
        Property(e => e.FieldValue).HasColumnName(nameof(AchApprove.FieldValue)).IsRequired(true);
        Property(e => e.ApproveStatus).HasColumnName(nameof(AchApprove.ApproveStatus)).IsRequired(true);

    }
}
