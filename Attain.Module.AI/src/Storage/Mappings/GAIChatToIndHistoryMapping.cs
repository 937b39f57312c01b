/*
 * Maps history rows of chat-to-Ind links to GAIChatToInd_History. Unlike GAIChatToIndMapping,
 * ChatId, IndId and RoleId are nullable here. This mapping also declares no foreign keys and no
 * unique index.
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
    public class GAIChatToIndHistoryMapping : SharedHistoryMapping<GAIChatToIndHistory, Int32>, IAIStorageMapping
    {
        public GAIChatToIndHistoryMapping()
            : base("GAIChatToInd_History")
        {
        }

        protected override void OnConfigure(EntityTypeBuilder<GAIChatToIndHistory> builder)
        {
            base.OnConfigure(builder);

            // Id is configured explicitly here as required, while the three link columns below may
            // be null.
            builder.Property(e => e.Id).HasColumnName("Id").IsRequired(true);
            builder.Property(e => e.ChatId).HasColumnName("ChatId").IsRequired(false);
            builder.Property(e => e.IndId).HasColumnName("IndId").IsRequired(false);
            builder.Property(e => e.RoleId).HasColumnName("RoleId").IsRequired(false);
        }

    }
}
