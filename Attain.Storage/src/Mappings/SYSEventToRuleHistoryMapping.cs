/*
 * Maps SYSEventToRuleHistory onto SYSEventToRule_History, naming EventId, RuleId, Handled and
 * HandledAt after their properties and leaving nullability to EF Core conventions, whereas the
 * live SYSEventToRule mapping requires every one of these columns except HandledAt.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    /// <summary>
    /// History version: SYSEventToRule - Entity mapping configuration for mapping events to assigned rules to run on
    /// </summary>
    [StorageExport(typeof(IAttainStorageMapping))]
    public class SYSEventToRuleHistoryMapping() : HistoryMapping<SYSEventToRuleHistory>("SYSEventToRule_History"), IAttainStorageMapping
    {
        protected override void OnConfigureHistory(EntityTypeBuilder<SYSEventToRuleHistory> builder)
        {
            // nameof keeps column names in step with property names, so a rename changes the
            // column and needs a migration.
            builder.Property(e => e.EventId).HasColumnName(nameof(SYSEventToRuleHistory.EventId));
            builder.Property(e => e.RuleId).HasColumnName(nameof(SYSEventToRuleHistory.RuleId));
            builder.Property(e => e.Handled).HasColumnName(nameof(SYSEventToRuleHistory.Handled));
            builder.Property(e => e.HandledAt).HasColumnName(nameof(SYSEventToRuleHistory.HandledAt));
        }
    }
}
