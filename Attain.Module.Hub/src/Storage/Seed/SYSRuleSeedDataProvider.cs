/*
 * Seeds one system rule, with the fixed id 12, that is immediate and active for the event type
 * whose internal reference is integrated-systems-synchronized, conditioned on System being svcnow;
 * the explicit id needs identity insert.
 */
using Microsoft.Extensions.DependencyInjection;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;

namespace Attain.Module.Hub.Storage.Seed;

[Export(typeof(ISeedDataProvider))]
[AttainDbSeederPriority(230)]
public class SYSRuleSeedDataProvider : SeedDataProviderWithContextBase<SYSRule, AttainDbContext>
{
    public SYSRuleSeedDataProvider() : base(x => x.Id)
    { }

    protected override Boolean RequiresIdentityInsert => true;

    public override IList<SeedItem<SYSRule>> GetEntities()
    {
        // The event type must already be stored; when none matches, eventType is null and reading
        // its Id throws.
        var eventType = db.Set<REFEventType>().FirstOrDefault(x => x.InternalRef == "integrated-systems-synchronized");

        return new List<SeedItem<SYSRule>>()
            .New(new SYSRule { Id = 12, EventTypeId = eventType.Id, Immediate = true, Active = true, EventCondition = "[{\"Key\":\"System\",\"Value\":\"svcnow\"}]" });
    }
}
