/*
 * Configures GAIChatMessageSummary on the versionable base, keyed on Id. SessionId, FromMessageId,
 * ToMessageId and TokenCount are required, Summary is optional, and the summary has a cascading
 * link to its session.
 */
using Attain.Module.AI;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Attain.Module.AI.Storage.Mappings
{
    [StorageExport(typeof(IAIStorageMapping))]
    public class GAIChatMessageSummaryMapping : SharedVersionableMapping<GAIChatMessageSummary, int>, IAIStorageMapping
    {
        public GAIChatMessageSummaryMapping() : base("GAIChatMessageSummary", e => e.Id)
        { }

        protected override void OnConfigure(EntityTypeBuilder<GAIChatMessageSummary> builder)
        {
            base.OnConfigure(builder);

            builder.Property(e => e.SessionId).HasColumnName("SessionId").IsRequired();
            // FromMessageId and ToMessageId are required columns, but this mapping declares no
            // relationship to a message for either of them.
            builder.Property(e => e.FromMessageId).HasColumnName("FromMessageId").IsRequired();
            builder.Property(e => e.ToMessageId).HasColumnName("ToMessageId").IsRequired();
            builder.Property(e => e.Summary).HasColumnName("Summary").IsRequired(false);
            builder.Property(e => e.TokenCount).HasColumnName("TokenCount").IsRequired();
            // WithMany() without a navigation means GAIChatSession exposes no collection of
            // summaries. Deleting a session still deletes its summaries through this cascade,
            // alongside its messages.
            builder.HasOne(e => e.Session)
                .WithMany()
                .HasForeignKey(e => e.SessionId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
