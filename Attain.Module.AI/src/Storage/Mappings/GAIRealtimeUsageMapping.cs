/*
 * Maps realtime usage records to the GAIRealtimeUsage table. Each row carries a required SessionId
 * and Timestamp, optional call and response ids of up to 64 characters each, and an optional,
 * unbounded UsageJson text.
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
    public class GAIRealtimeUsageMapping : SharedVersionableMapping<GAIRealtimeUsage, Int32>, IAIStorageMapping
    {
        public GAIRealtimeUsageMapping()
            : base("GAIRealtimeUsage", (x => x.Id))
        {
        }

        protected override void OnConfigure(EntityTypeBuilder<GAIRealtimeUsage> builder)
        {
            base.OnConfigure(builder);

            // SessionId has no relationship configured here. It is indexed below under EF Core's
            // default index name for lookups by session.
            builder.Property(e => e.SessionId).HasColumnName("SessionId").IsRequired(true);
            builder.Property(e => e.CallId).HasColumnName("CallId").HasMaxLength(64).IsRequired(false);
            builder.Property(e => e.ResponseId).HasColumnName("ResponseId").HasMaxLength(64).IsRequired(false);
            builder.Property(e => e.UsageJson).HasColumnName("UsageJson").IsRequired(false);
            builder.Property(e => e.Timestamp).HasColumnName("Timestamp").IsRequired(true);

            // Index for efficient session lookup
            builder.HasIndex(e => e.SessionId);
        }

    }
}
