/*
 * Seeds the link from rule 12 to the integration-actions action. The action's Id is read from the
 * context the base class exposes as db, and rows are selected by the RuleId and ActionId pair.
 */
using Microsoft.Extensions.DependencyInjection;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.Hub.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
[AttainDbSeederPriority(231)]
public class SYSRulToActSeedDataProvider : SeedDataProviderWithContextBase<SYSRulToAct, AttainDbContext>
{
    public SYSRulToActSeedDataProvider() : base(e => new { e.RuleId, e.ActionId })
    { }

    public override IList<SeedItem<SYSRulToAct>> GetEntities()
    {
        // Relies on REFActionSeedDataProvider having seeded this action; a missing row gives null,
        // and action.Id throws.
        var action = db.Set<REFAction>().FirstOrDefault(x => x.InternalRef == "integration-actions");

        return new List<SeedItem<SYSRulToAct>>()
            .New(new SYSRulToAct { RuleId = 12, ActionId = action.Id });
    }
}
