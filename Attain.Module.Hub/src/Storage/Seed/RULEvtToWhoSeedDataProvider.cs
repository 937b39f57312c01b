/*
 * Seeds a link from rule 12 to the "anybody" who entry, which is read through the base class's db
 * context. Rows are selected by the RuleId and WhoId pair.
 */
using Microsoft.Extensions.DependencyInjection;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.Hub.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
[AttainDbSeederPriority(231)]
public class RULEvtToWhoSeedDataProvider : SeedDataProviderWithContextBase<RULEvtToWho, AttainDbContext>
{
    public RULEvtToWhoSeedDataProvider() : base(e => new { e.RuleId, e.WhoId })
    { }

    public override IList<SeedItem<RULEvtToWho>> GetEntities()
    {
        // The who row must already exist; otherwise FirstOrDefault returns null and who.Id throws.
        var who = db.Set<REFWho>().FirstOrDefault(x => x.InternalRef == "anybody");

        return new List<SeedItem<RULEvtToWho>>()
            .New(new RULEvtToWho { RuleId = 12, WhoId = who.Id });
    }
}
