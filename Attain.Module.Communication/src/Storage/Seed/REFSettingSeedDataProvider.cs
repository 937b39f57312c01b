/*
 * Seeds three settings rows keyed by InternalRef, the selector handed to the base constructor: two
 * schedule strings and one numeric day count. The two schedule settings use the same InternalRef
 * strings and values as the jobs in SYSJobSeedDataProvider, so a schedule change here has a twin
 * there.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Attain.Module.Communication.Storage.Seed
{
    [Export(typeof(ISeedDataProvider))]
    public class REFSettingSeedDataProvider : SeedDataProviderBase<REFSetting>
    {
        /// <summary>
        /// InternalRef identifies each seeded row, and the Update call names its row by that same
        /// string.
        /// </summary>
        public REFSettingSeedDataProvider() : base(e => e.InternalRef)
        {
        }

        /// <summary>
        /// Order matters in the chain: the Update for the scheduled-execute setting follows its New
        /// and changes Value from the first string to the second. The day count is stored as the
        /// text "90", while DataType marks it as Number.
        /// </summary>
        public override IList<SeedItem<REFSetting>> GetEntities() =>
            new List<SeedItem<REFSetting>>()
            .New(new()
            {
                InternalRef = "job*communication-actions-scheduled-execute",
                DataType = SettingDataType.String,
                Title = "Scheduled Communication Actions Execution Schedule",
                Value = "30 * * * *"
            })
            .Update("job*communication-actions-scheduled-execute", a => a.Value = "0,30 * * * *")
            .New(new()
            {
                InternalRef = "job*auto-device-token-cleanup",
                DataType = SettingDataType.String,
                Title = "Auto Device Token Cleanup Schedule",
                Value = "0 1 * * 0"
            })
            .New(new()
            {
                InternalRef = "ref*sa-device-token-timespan-days",
                DataType = SettingDataType.Number,
                Title = "Delete device tokens after N days",
                Value = "90"
            });
    }
}
