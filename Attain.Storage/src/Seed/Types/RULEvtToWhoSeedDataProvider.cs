/*
 * Seeds the link from each rule to a REFWho row: it looks up two REFWho rows by InternalRef and
 * attaches rule IDs 1 to 11 to one of them, with the RuleId/WhoId pair given to the base as the
 * selector.
 */
using System.Linq.Expressions;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed.Types;
[Export(typeof(ISeedDataProvider))]
public class RULEvtToWhoSeedDataProvider : SeedDataProviderWithContextBase<RULEvtToWho, AttainDbContext>
{
    public RULEvtToWhoSeedDataProvider() : base(e => new
    {
        e.RuleId,
        e.WhoId
    })
    {
    }

    public override IList<SeedItem<RULEvtToWho>> GetEntities()
    {
        // Both lookups return null when the InternalRef is absent, and reading Id below then
        // throws, so the REFWho rows must exist before GetEntities is called.
        var anybodyWho = db.Set<REFWho>().FirstOrDefault(x => x.InternalRef == "anybody");
        var anyManager = db.Set<REFWho>().FirstOrDefault(x => x.InternalRef == "any-manager");

        // Each of the eleven rules gets exactly one row; rules 3 and 5 use the any-manager entry
        // and the other nine use anybody.
        return new List<SeedItem<RULEvtToWho>>()
            .New(new RULEvtToWho()
            {
                RuleId = 1,
                WhoId = anybodyWho.Id,
            })
            .New(new RULEvtToWho()
            {
                RuleId = 2,
                WhoId = anybodyWho.Id,
            })
            .New(new RULEvtToWho()
            {
                RuleId = 3,
                WhoId = anyManager.Id,
            })
            .New(new RULEvtToWho()
            {
                RuleId = 4,
                WhoId = anybodyWho.Id,
            })
            .New(new RULEvtToWho()
            {
                RuleId = 5,
                WhoId = anyManager.Id
            })
            .New(new RULEvtToWho()
            {
                RuleId = 6,
                WhoId = anybodyWho.Id,
            })
            .New(new RULEvtToWho()
            {
                RuleId = 7,
                WhoId = anybodyWho.Id,
            })
            .New(new RULEvtToWho()
            {
                RuleId = 8,
                WhoId = anybodyWho.Id,
            })
            .New(new RULEvtToWho()
            {
                RuleId = 9,
                WhoId = anybodyWho.Id,
            })
            .New(new RULEvtToWho()
            {
                RuleId = 10,
                WhoId = anybodyWho.Id,
            })
            .New(new RULEvtToWho()
            {
                RuleId = 11,
                WhoId = anybodyWho.Id,
            })
            ;
    }
}
