/*
 * Copies each distinct external email address stored against rule 6 for the send-email action into
 * a rule-11 entry for that same action, keyed on RuleId, ActionId and ExternalAddress.
 */
using Attain.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed
{
    [Export(typeof(ISeedDataProvider))]
    public class RULActToExtSeedDataProvider : SeedDataProviderWithContextBase<RULActToExt, AttainDbContext>
    {
        public RULActToExtSeedDataProvider()
            : base(e => new { e.RuleId, e.ActionId, e.ExternalAddress })
        {
        }

        public override IList<SeedItem<RULActToExt>> GetEntities()
        {
            var emailAction = db.Set<REFAction>()
                .FirstOrDefault(x => x.InternalRef == "send-email");

            var seedItems = new List<SeedItem<RULActToExt>>();

            // Without the send-email action row there is no action id to filter on or assign, so
            // nothing is seeded.
            if (emailAction == null)
            {
                return seedItems;
            }

            // Add distinct external email targets for rule 6
            var externalEmails = db.Set<RULActToExt>()
                .Where(x => x.RuleId == 6 && x.ActionId == emailAction.Id && x.ExternalAddress != null)
                .Select(x => x.ExternalAddress!)
                .Distinct()
                .ToList();

            // Null addresses are filtered out and duplicates collapsed, so three stored rule-6
            // rows holding two distinct addresses yield two items.
            foreach (var email in externalEmails)
            {
                seedItems.New(new RULActToExt
                {
                    RuleId = 11, // GenerateAlertAchievementUpdated
                    ActionId = emailAction.Id,
                    ExternalAddress = email
                });
            }

            return seedItems;
        }
    }
}
