/*
 * Supplies four fixed help tags as seed data, exported as a seed data provider with seeder
 * priority 11 and keyed by slug.
 */
using Attain.Module.Help.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;

namespace Attain.Module.Help.Storage.Seed
{
    [Export(typeof(ISeedDataProvider))]
    [AttainDbSeederPriority(11)]
    public class HelpTagSeedDataProvider
        : SeedDataProviderBase<HelpTag>
    {
        /// <summary>
        /// Passes Slug to the base class as the key selector; the four slugs below are distinct, so
        /// each tag has its own key.
        /// </summary>
        public HelpTagSeedDataProvider() : base(e => e.Slug)
        {

        }

        public override IList<SeedItem<HelpTag>> GetEntities()
        {
            // The chained New calls build the list from the four tags in this order, each pairing
            // a display title with a lowercase hyphenated slug.
            return new List<SeedItem<HelpTag>>()
                .New(new HelpTag
                {
                    Title = "Help Menu",
                    Slug = "help-menu",
                })
                .New(new HelpTag
                {
                    Title = "Mobile",
                    Slug = "mobile",
                })
                .New(new HelpTag
                {
                    Title = "Web",
                    Slug = "web",
                })
                .New(new HelpTag
                {
                    Title = "Attain Help",
                    Slug = "attain-help",
                });
        }
    }
}
