/*
 * Maps system prompts to the GAIChatSystemPrompt table, with each prompt tied to a chat session by
 * a required SessionId. The prompt text is stored as nvarchar(max). The session link is one-way
 * with restricted delete, so a session that still has prompts cannot be deleted until those
 * prompts are removed.
 */
using System;
using Attain.Module.AI.Core;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Module.AI.Storage.Mappings
{
    [StorageExport(typeof(IAIStorageMapping))]
    public class GAIChatSystemPromptMapping : SharedVersionableMapping<GAIChatSystemPrompt, Int32>, IAIStorageMapping
    {
        public GAIChatSystemPromptMapping()
            : base("GAIChatSystemPrompt", (x => x.Id))
        {
        }

        protected override void OnConfigure(EntityTypeBuilder<GAIChatSystemPrompt> builder)
        {
            base.OnConfigure(builder);

            // SessionId is both the foreign key configured below and the column of the named
            // IX_GAIChatSystemPrompt_SessionId index, which serves lookups of prompts by session.
            builder.Property(e => e.SessionId).HasColumnName("SessionId").IsRequired(true);
            builder.Property(e => e.Prompt).HasColumnName("Prompt").HasColumnType("nvarchar(max)").IsRequired(true);

            // Relationships
            builder.HasOne(e => e.Session)
                .WithMany() // No navigation property back to many from GAIChatSession for prompts
                .HasForeignKey(e => e.SessionId)
                .OnDelete(DeleteBehavior.Restrict);

            // Indexes
            builder.HasIndex(e => e.SessionId).HasDatabaseName("IX_GAIChatSystemPrompt_SessionId");
        }

    }
}
