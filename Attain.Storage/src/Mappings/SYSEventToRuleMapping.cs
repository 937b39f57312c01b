using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Attain.Storage.Mappings
{
    /// <summary>
    /// Entity mapping configuration for mapping events to assigned rules to run on (log data here when reviewing results of events / handling of rule)
    /// </summary>
    [StorageExport(typeof(IAttainStorageMapping))]
    public class SYSEventToRuleMapping : VersionableMapping<SYSEventToRule>, IAttainStorageMapping
    {
        public SYSEventToRuleMapping() : base("SYSEventToRule", e => e.Id) { }

        protected override void OnConfigureVersionable(EntityTypeBuilder<SYSEventToRule> builder)
        {
            builder.Property(e => e.EventId).HasColumnName(nameof(SYSEventToRule.EventId)).IsRequired();
            builder.Property(e => e.RuleId).HasColumnName(nameof(SYSEventToRule.RuleId)).IsRequired();
            builder.Property(e => e.Handled).HasColumnName(nameof(SYSEventToRule.Handled)).IsRequired();
            builder.Property(e => e.HandledAt).HasColumnName(nameof(SYSEventToRule.HandledAt));
        }
    }
}
