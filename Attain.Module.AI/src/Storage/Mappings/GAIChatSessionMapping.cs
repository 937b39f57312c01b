/*
 * Configures GAIChatSession on the versionable base, keyed on Id. Title (up to 500 characters),
 * ParticipantId and Hidden are required, Options is optional, and the session owns its message
 * collection.
 */
using Attain.Module.AI;
using Attain.Storage.Contract;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;


namespace Attain.Module.AI.Storage.Mappings
{
    [StorageExport(typeof(IAIStorageMapping))]
    public class GAIChatSessionMapping : SharedVersionableMapping<GAIChatSession, int>, IAIStorageMapping
    {
        public GAIChatSessionMapping() : base("GAIChatSession", e => e.Id)
        { }

        protected override void OnConfigure(EntityTypeBuilder<GAIChatSession> builder)
        {
            base.OnConfigure(builder);

            builder.Property(e => e.Title).HasColumnName("Title").HasMaxLength(500).IsRequired();
            builder.Property(e => e.ParticipantId).HasColumnName("ParticipantId").IsRequired();
            builder.Property(e => e.Hidden).HasColumnName("Hidden").IsRequired();
            builder.Property(e => e.Options).HasColumnName("Options").HasColumnType("nvarchar(max)").IsRequired(false);

            // This cascade starts the delete chain: removing a session removes its messages, and
            // the other mappings' cascades then remove their attachments, tool calls and images.
            // Summaries are removed by the separate cascade on SessionId in
            // GAIChatMessageSummaryMapping.
            builder.HasMany(e => e.Messages)
                .WithOne(e => e.Session)
                .HasForeignKey(e => e.SessionId)
                .OnDelete(DeleteBehavior.Cascade);
        }
    }
}
