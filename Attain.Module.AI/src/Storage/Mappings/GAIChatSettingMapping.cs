/*
 * Maps current chat settings to the GAIChatSetting table, passing Id as the key selector to the
 * shared versionable base mapping. Title, Deployment, Model and SystemMessage are required, so
 * their columns are created non-nullable. LogitBiases, Tools and Converters stay optional.
 * GAIChatSettingHistoryMapping repeats these columns with the required flags relaxed.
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
    public class GAIChatSettingMapping : SharedVersionableMapping<GAIChatSetting, Int32>, IAIStorageMapping
    {
        public GAIChatSettingMapping()
            : base("GAIChatSetting", (x => x.Id))
        {
        }

        protected override void OnConfigure(EntityTypeBuilder<GAIChatSetting> builder)
        {
            base.OnConfigure(builder);

            // The length limits match the history mapping (500, 256, 256), so values copied
            // between the two tables fit.
            builder.Property(e => e.Title).HasColumnName("Title").HasMaxLength(500).IsRequired(true);
            builder.Property(e => e.Deployment).HasColumnName("Deployment").HasMaxLength(256).IsRequired(true);
            builder.Property(e => e.Model).HasColumnName("Model").HasMaxLength(256).IsRequired(true);
            // No length limit is set, so the system message can be of any size but can never be
            // null.
            builder.Property(e => e.SystemMessage).HasColumnName("SystemMessage").IsRequired(true);
            builder.Property(e => e.Temperature).HasColumnName("Temperature");
            builder.Property(e => e.TopP).HasColumnName("TopP");
            builder.Property(e => e.FrequencyPenalty).HasColumnName("FrequencyPenalty");
            builder.Property(e => e.PresencePenalty).HasColumnName("PresencePenalty");
            builder.Property(e => e.LogitBiases).HasColumnName("LogitBiases").IsRequired(false);
            builder.Property(e => e.IncludeLogProbabilities).HasColumnName("IncludeLogProbabilities");
            builder.Property(e => e.TopLogProbabilityCount).HasColumnName("TopLogProbabilityCount");
            builder.Property(e => e.MaxOutputTokenCount).HasColumnName("MaxOutputTokenCount");
            builder.Property(e => e.Seed).HasColumnName("Seed");
            builder.Property(e => e.Tools).HasColumnName("Tools").IsRequired(false);
            builder.Property(e => e.Converters).HasColumnName("Converters").IsRequired(false);
        }

    }
}
