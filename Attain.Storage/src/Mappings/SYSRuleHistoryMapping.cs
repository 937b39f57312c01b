/*
 * Maps rule history to the SYSRule_History table through the history base mapping. It names the
 * event type, event condition, job id, immediate, active and type columns.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Mappings;

[StorageExport(typeof(IAttainStorageMapping))]
public class SYSRuleHistoryMapping : HistoryMapping<SYSRuleHistory>, IAttainStorageMapping
{
    public SYSRuleHistoryMapping() : base("SYSRule_History")
    {
    }

    protected override void OnConfigureHistory(EntityTypeBuilder<SYSRuleHistory> builder)
    {
        // No column is marked required, so each column's nullability follows its property's CLR
        // type. JobId is mapped as a plain column, and no relationship to the job mapping is
        // declared here.
        builder.Property(e => e.EventTypeId).HasColumnName("EventTypeId");
        builder.Property(e => e.EventCondition).HasColumnName("EventCondition");
        builder.Property(e => e.JobId).HasColumnName("JobId");
        builder.Property(e => e.Immediate).HasColumnName("Immediate");
        builder.Property(e => e.Active).HasColumnName("Active");
        builder.Property(e => e.Type).HasColumnName("Type");
    }
}
