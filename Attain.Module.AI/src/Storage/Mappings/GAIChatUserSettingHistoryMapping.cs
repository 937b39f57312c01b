/*
 * Maps history rows of user chat settings to GAIChatUserSetting_History. It uses the same two
 * columns as GAIChatUserSettingMapping: an optional, unbounded Memory text and AccountId, whose
 * nullability follows its CLR type.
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
    public class GAIChatUserSettingHistoryMapping : SharedHistoryMapping<GAIChatUserSettingHistory, Int32>, IAIStorageMapping
    {
        public GAIChatUserSettingHistoryMapping()
            : base("GAIChatUserSetting_History")
        {
        }

        protected override void OnConfigure(EntityTypeBuilder<GAIChatUserSettingHistory> builder)
        {
            base.OnConfigure(builder);

            builder.Property(e => e.Memory).HasColumnName("Memory").IsRequired(false);
            builder.Property(e => e.AccountId).HasColumnName("AccountId");
        }

    }
}
