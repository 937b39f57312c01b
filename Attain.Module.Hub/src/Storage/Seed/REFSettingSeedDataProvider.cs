/*
 * Seeds the string setting for the integrated systems sync schedule, using the same InternalRef as
 * the job seeded by SYSJobSeedDataProvider.
 */
using Microsoft.Extensions.DependencyInjection;
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.Hub.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
public class REFSettingSeedDataProvider : SeedDataProviderBase<REFSetting>
{
    public REFSettingSeedDataProvider() : base(e => e.InternalRef)
    { }

    public override IList<SeedItem<REFSetting>> GetEntities()
    {
        // The value is a five-field cron expression: minute 0 of hour 8, every day. It matches the
        // job's own Schedule.
        return new List<SeedItem<REFSetting>>()
            .New(new REFSetting { InternalRef = "job*integrated-systems-sync", DataType = SettingDataType.String, Title = "Integrated Systems Synchronization Schedule", Value = "0 8 * * *" });
    }
}
