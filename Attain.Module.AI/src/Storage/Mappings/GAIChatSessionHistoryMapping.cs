/*
 * Maps GAIChatSessionHistory under the name GAIChatSession_History on the shared history base.
 * Title (up to 500 characters), ParticipantId and Options are all optional.
 */
using Attain.Module.AI;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Attain.Module.AI.Storage.Mappings
{
    [StorageExport(typeof(IAIStorageMapping))]
    public class GAIChatSessionHistoryMapping : SharedHistoryMapping<GAIChatSessionHistory, int>, IAIStorageMapping
    {
        public GAIChatSessionHistoryMapping() : base("GAIChatSession_History")
        { }

        protected override void OnConfigure(EntityTypeBuilder<GAIChatSessionHistory> builder)
        {
            base.OnConfigure(builder);

            builder.Property(e => e.Title).HasColumnName("Title").HasMaxLength(500).IsRequired(false);
            builder.Property(e => e.ParticipantId).HasColumnName("ParticipantId").IsRequired(false);
            // Options uses nvarchar(max), as it does on the live session. The Hidden property from
            // GAIChatSessionMapping has no column mapped here.
            builder.Property(e => e.Options).HasColumnName("Options").HasColumnType("nvarchar(max)").IsRequired(false);
        }
    }
}
