/*
 * Maps user chat settings to the GAIChatUserSetting table, keyed by Id through the versionable
 * base mapping. Each row stores an optional, unbounded Memory text together with an AccountId.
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
    public class GAIChatUserSettingMapping : SharedVersionableMapping<GAIChatUserSetting, Int32>, IAIStorageMapping
    {
        public GAIChatUserSettingMapping()
            : base("GAIChatUserSetting", (x => x.Id))
        {
        }

        protected override void OnConfigure(EntityTypeBuilder<GAIChatUserSetting> builder)
        {
            base.OnConfigure(builder);

            builder.Property(e => e.Memory).HasColumnName("Memory").IsRequired(false);
            // No relationship or index is configured for AccountId in this mapping, so it is
            // stored as a plain column.
            builder.Property(e => e.AccountId).HasColumnName("AccountId");
        }

    }
}
