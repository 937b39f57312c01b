using System.Diagnostics.CodeAnalysis;
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
public class AchDeliverableMapping : VersionableMapping<AchDeliverable>, IAttainStorageMapping
{
    protected override void OnConfigureVersionable(EntityTypeBuilder<AchDeliverable> builder)
    {
        Property(e => e.Description).HasColumnName(nameof(AchDeliverable.Description)).IsRequired(true);
        Property(e => e.Conjunction).HasColumnName(nameof(AchDeliverable.Conjunction)).IsRequired(true);
        Property(e => e.Order).HasColumnName(nameof(AchDeliverable.Order)).IsRequired(true);
        Property(e => e.UniqueId).HasColumnName(nameof(AchDeliverable.UniqueId)).IsRequired(true);

        HasMany(e => e.TargetLinks).WithOne(x => x.Deliverable).IsRequired(true)
            .HasForeignKey(x => x.DeliverableId);
    }
}
