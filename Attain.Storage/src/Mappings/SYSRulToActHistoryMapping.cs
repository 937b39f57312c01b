/*
 * Maps SYSRulToActHistory onto the SYSRulToAct_History table through the HistoryMapping base,
 * adding the rule and action id columns. The mapping is exported under IAttainStorageMapping.
 */
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;

namespace Attain.Storage.Mappings
{
    [StorageExport(typeof(IAttainStorageMapping))]
    public class SYSRulToActHistoryMapping : HistoryMapping<SYSRulToActHistory>, IAttainStorageMapping
    {
        public SYSRulToActHistoryMapping() : base("SYSRulToAct_History")
        {
        }

        /// <summary>
        /// Columns take the property names through nameof, so renaming RuleId or ActionId also
        /// renames the column and needs a matching schema change. Unlike the live mapping, neither
        /// column is marked required.
        /// </summary>
        protected override void OnConfigureHistory(EntityTypeBuilder<SYSRulToActHistory> builder)
        {
            builder.Property(e => e.RuleId).HasColumnName(nameof(SYSRulToActHistory.RuleId));
            builder.Property(e => e.ActionId).HasColumnName(nameof(SYSRulToActHistory.ActionId));
        }
    }
}
