/*
 * Seeds one active reference action, integration-actions, in the Integration category.
 */
using Microsoft.Extensions.DependencyInjection;
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.Hub.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
[AttainDbSeederPriority(210)]
public class REFActionSeedDataProvider : SeedDataProviderBase<REFAction>
{
    public REFActionSeedDataProvider() : base(e => e.InternalRef)
    { }

    public override IList<SeedItem<REFAction>> GetEntities()
    {
        // SYSRulToActSeedDataProvider reads this row by InternalRef and uses its Id without a null
        // check, so this row must exist before that provider runs.
        return new List<SeedItem<REFAction>>()
            .New(new REFAction { InternalRef = "integration-actions", Title = "Integrated Systems Updated", Category = ActionCategory.Integration, Active = true });
    }
}
