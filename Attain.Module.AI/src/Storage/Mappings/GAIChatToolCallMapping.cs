/*
 * Maps tool call records to the GAIChatToolCall table. Only FunctionName is required, and it is
 * limited to 100 characters. CallId (100) and Type (50) are optional and bounded, while Arguments
 * and Result have no length limit and may be null.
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
    public class GAIChatToolCallMapping : SharedVersionableMapping<GAIChatToolCall, Int32>, IAIStorageMapping
    {
        public GAIChatToolCallMapping()
            : base("GAIChatToolCall", (x => x.Id))
        {
        }

        protected override void OnConfigure(EntityTypeBuilder<GAIChatToolCall> builder)
        {
            base.OnConfigure(builder);

            builder.Property(e => e.CallId).HasColumnName("CallId").HasMaxLength(100).IsRequired(false);
            builder.Property(e => e.Type).HasColumnName("Type").HasMaxLength(50).IsRequired(false);
            builder.Property(e => e.FunctionName).HasColumnName("FunctionName").HasMaxLength(100).IsRequired(true);
            builder.Property(e => e.Arguments).HasColumnName("Arguments").IsRequired(false);
            builder.Property(e => e.Result).HasColumnName("Result").IsRequired(false);
            // Duration has no IsRequired call, so its nullability follows its CLR type.
            builder.Property(e => e.Duration).HasColumnName("Duration");
        }

    }
}
