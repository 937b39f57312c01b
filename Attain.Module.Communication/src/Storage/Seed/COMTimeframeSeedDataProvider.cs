/*
 * Supplies the fixed COMTimeframe rows, keyed by Id, that the seeder writes: any time, workdays
 * and weekends, each expressed as a cron pattern.
 */
using Attain.Module.Communication.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Attain.Module.Communication.Storage.Seed
{
    [Export(typeof(ISeedDataProvider))]
    public class COMTimeframeSeedDataProvider : SeedDataProviderBase<COMTimeframe>
    {
        public COMTimeframeSeedDataProvider() : base(e => e.Id)
        {
        }

        /// <summary>
        /// Identity insert is needed because the rows carry explicit Ids 1 to 3.
        /// </summary>
        protected override bool RequiresIdentityInsert => true;

        public override IList<SeedItem<COMTimeframe>> GetEntities()
        {
            // In the day-of-week field, 1-5 is Monday to Friday and 0,6 is Sunday and Saturday;
            // the other four fields are wildcards.
            return new List<SeedItem<COMTimeframe>>().New(new()
            {
                Id = 1,
                Title = "Anytime",
                Cron = "* * * * *",
            })
            .New(new()
            {
                Id = 2,
                Title = "Workdays",
                Cron = "* * * * 1-5",
            })
            .New(new()
            {
                Id = 3,
                Title = "Weekends",
                Cron = "* * * * 0,6",
            });
        }
    }
}
