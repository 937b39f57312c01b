/*
 * Seeds the inactive system job for integrated systems sync with a fixed Id of 6 and a daily 08:00
 * cron schedule, selected by InternalRef.
 */
using Microsoft.Extensions.DependencyInjection;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.Hub.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
public class SYSJobSeedDataProvider : SeedDataProviderBase<SYSJob>
{
    public SYSJobSeedDataProvider() : base(e => e.InternalRef)
    { }

    /// <summary>
    /// True because the seed sets Id explicitly instead of letting the database generate it.
    /// </summary>
    protected override Boolean RequiresIdentityInsert => true;

    public override IList<SeedItem<SYSJob>> GetEntities()
    {
        return new List<SeedItem<SYSJob>>()
            .New(new SYSJob { Id = 6, InternalRef = "job*integrated-systems-sync", Title = "Integrated Systems Synchronization", Schedule = "0 8 * * *", Active = false, Type = Contract.Enums.JobType.System });
    }
}
