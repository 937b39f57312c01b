/*
 * Maps GAIChatMessageHistory under the name GAIChatMessage_History on the shared history base. All
 * of its message columns are optional, including Role, Content and Timestamp, which
 * GAIChatMessageMapping requires.
 */
using Attain.Module.AI;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Attain.Module.AI.Storage.Mappings
{
    [StorageExport(typeof(IAIStorageMapping))]
    public class GAIChatMessageHistoryMapping : SharedHistoryMapping<GAIChatMessageHistory, int>, IAIStorageMapping
    {
        public GAIChatMessageHistoryMapping() : base("GAIChatMessage_History")
        { }

        protected override void OnConfigure(EntityTypeBuilder<GAIChatMessageHistory> builder)
        {
            base.OnConfigure(builder);

            // SessionId is mapped here as a plain column with no relationship. The live message
            // gets its SessionId through the relationship declared in GAIChatSessionMapping.
            builder.Property(e => e.SessionId).HasColumnName("SessionId").IsRequired(false);
            builder.Property(e => e.Role).HasColumnName("Role").HasMaxLength(50).IsRequired(false);
            builder.Property(e => e.Content).HasColumnName("Content").IsRequired(false);
            builder.Property(e => e.Timestamp).HasColumnName("Timestamp").IsRequired(false);
        }
    }
}
