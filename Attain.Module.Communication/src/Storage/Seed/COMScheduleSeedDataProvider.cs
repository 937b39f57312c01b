/*
 * Supplies the fixed COMSchedule rows, keyed by Id, that the seeder writes for the communication
 * storage.
 */
using Attain.Module.Communication.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Attain.Module.Communication.Storage.Seed
{
    [Export(typeof(ISeedDataProvider))]
    public class COMScheduleSeedDataProvider : SeedDataProviderBase<COMSchedule>
    {
        public COMScheduleSeedDataProvider() : base(e => e.Id)
        {
        }

        /// <summary>
        /// Identity insert is needed because the rows carry explicit Ids 1 and 2.
        /// </summary>
        protected override bool RequiresIdentityInsert => true;

        public override IList<SeedItem<COMSchedule>> GetEntities()
        {
            // "* * * * *" fires every minute. "0 8 * * 1" fires at 08:00 on Monday, which the
            // scheduled job evaluates against UTC.
            return new List<SeedItem<COMSchedule>>().New(new()
            {
                Id = 1,
                Title = "Immediately",
                Cron = "* * * * *",
            })
            .New(new()
            {
                Id = 2,
                Title = "At 8am on Monday",
                Cron = "0 8 * * 1",
            });
        }
    }
}
