using Attain.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed
{
    [Export(typeof(ISeedDataProvider))]
    [AttainDbSeederPriority(AttainDbSeeder.AttainDbSeederPriority.Who)] // Integer indicating seeding order (lower priority = earlier)
    public class REFWhoSeedDataProvider : SeedDataProviderBase<REFWho>
    {
        public REFWhoSeedDataProvider()
            : base(x => x.InternalRef) { }

        // 1) The codes here must be unique
        // 2) Never change the code..always add a new one and deactivate the old one
        // 4) Never delete a code
        // 5) You can update the title at will
        public override IList<SeedItem<REFWho>> GetEntities() =>
        new List<SeedItem<REFWho>>()
            .New(new REFWho { InternalRef = "any-manager", Title = "Any Manager" })
            .New(new REFWho { InternalRef = "anybody", Title = "Anybody" })
            .New(new REFWho { InternalRef = "owner", Title = "Owner" })
            .New(new REFWho { InternalRef = "direct-manager", Title = "Direct Manager" })
            .New(new REFWho { InternalRef = "individual", Title = "Individual" })
            .New(new REFWho { InternalRef = "owner-above", Title = "Owner Above" })
            .New(new REFWho { InternalRef = "owner-below", Title = "Owner Below" })
            .New(new REFWho { InternalRef = "owner-any-above", Title = "Owner Any Level Above" })
            .New(new REFWho { InternalRef = "owner-any-below", Title = "Owner Any Level Below" })
            ;
    }
}
