/*
 * Maps AchTargetHistory under the name AchTarget_History with the target's title, value, condition
 * reference, unique id and type id, none of them marked required.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class AchTargetHistoryMapping : HistoryMapping<AchTargetHistory>, IAttainStorageMapping
{
    public AchTargetHistoryMapping() : base("AchTarget_History")
    {

    }

    protected override void OnConfigureHistory(EntityTypeBuilder<AchTargetHistory> builder)
    {
        Property(e => e.Title).HasColumnName("Title");
        // Precision 19 with scale 4 matches the live Value column: up to 15 digits before the
        // point and 4 after.
        Property(e => e.Value).HasColumnName("Value").HasPrecision(19, 4);
        Property(e => e.ConditionRef).HasColumnName("ConditionRef");
        Property(e => e.UniqueId).HasColumnName("UniqueId");
        Property(e => e.TypeId).HasColumnName("TypeId");
    }
}
