using System.Diagnostics.CodeAnalysis;
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
public class AchDeliverableToAchTargetMapping : VersionableMapping<AchDeliverableToAchTarget>, IAttainStorageMapping
{
    protected override void OnConfigureVersionable(EntityTypeBuilder<AchDeliverableToAchTarget> builder)
    {
        Property(e => e.DeliverableId).HasColumnName(nameof(AchDeliverableToAchTarget.DeliverableId)).IsRequired(true);
        Property(e => e.TargetId).HasColumnName(nameof(AchDeliverableToAchTarget.TargetId)).IsRequired(true);

        HasIndex(e => new { e.DeliverableId, e.TargetId }).IsUnique(true)
            .HasDatabaseName("IX_AchDeliverableToAchTargetLink")
            .HasFilter(null)
            .IsDescending(false, false);
    }
}
