/*
 * Supplies the ten subject kinds, each a short code with a title, keyed on InternalRef and tagged
 * with the Subjects seeding priority.
 */
using Attain.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed
{
    [Export(typeof(ISeedDataProvider))]
    [AttainDbSeederPriority(AttainDbSeeder.AttainDbSeederPriority.Subjects)] // Integer indicating seeding order (lower priority = earlier)
    public class SECSubjectSeedDataProvider : SeedDataProviderBase<SECSubject>
    {
        public SECSubjectSeedDataProvider()
            : base(s => s.InternalRef) { }

        /// <summary>
        /// Each new() takes its type from New's parameter. Only InternalRef and Title are set, so
        /// every other property keeps its default, unlike the action seeds, which set Active
        /// explicitly.
        /// </summary>
        public override IList<SeedItem<SECSubject>> GetEntities() =>
        new List<SeedItem<SECSubject>>()
            .New(new() { InternalRef = "org", Title = "Organization" })
            .New(new() { InternalRef = "ind", Title = "Individual" })
            .New(new() { InternalRef = "ach", Title = "Achievement" })
            .New(new() { InternalRef = "inc", Title = "Achievement Indicator" })
            .New(new() { InternalRef = "tar", Title = "Achievement Deliverable Target" })
            .New(new() { InternalRef = "tic", Title = "Support Ticket" })
            .New(new() { InternalRef = "not", Title = "Note" })
            .New(new() { InternalRef = "tsk", Title = "Task" })
            .New(new() { InternalRef = "sou", Title = "Source" })
            .New(new() { InternalRef = "sig", Title = "Signal" })
        ;
    }
}
