/*
 * Maps GAIChatMessageSummaryHistory under the name GAIChatMessageSummary_History on the shared
 * history base. SessionId, FromMessageId, ToMessageId, Summary and TokenCount are all optional.
 */
using Attain.Module.AI;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Attain.Module.AI.Storage.Mappings
{
    [StorageExport(typeof(IAIStorageMapping))]
    public class GAIChatMessageSummaryHistoryMapping : SharedHistoryMapping<GAIChatMessageSummaryHistory, int>, IAIStorageMapping
    {
        public GAIChatMessageSummaryHistoryMapping() : base("GAIChatMessageSummary_History")
        { }

        protected override void OnConfigure(EntityTypeBuilder<GAIChatMessageSummaryHistory> builder)
        {
            // Base setup runs before the column mappings, so the mappings below take precedence
            // for any property that both configure.
            base.OnConfigure(builder);

            // No session relationship is declared here, unlike in GAIChatMessageSummaryMapping, so
            // this mapping gives these rows no cascade from a deleted session.
            builder.Property(e => e.SessionId).HasColumnName("SessionId").IsRequired(false);
            builder.Property(e => e.FromMessageId).HasColumnName("FromMessageId").IsRequired(false);
            builder.Property(e => e.ToMessageId).HasColumnName("ToMessageId").IsRequired(false);
            builder.Property(e => e.Summary).HasColumnName("Summary").IsRequired(false);
            builder.Property(e => e.TokenCount).HasColumnName("TokenCount").IsRequired(false);
        }
    }
}
