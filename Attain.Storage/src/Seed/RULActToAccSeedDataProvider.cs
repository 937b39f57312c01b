/*
 * Links rules to accounts, keyed on the pair of RuleId and AccId. The account found by the support
 * login gets rules 6 and 7. Rule 11 goes to each account already stored against rule 6, or to the
 * support account when none is.
 */
using Attain.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed
{
    [Export(typeof(ISeedDataProvider))]
    public class RULActToAccSeedDataProvider : SeedDataProviderWithContextBase<RULActToAcc, AttainDbContext>
    {
        public RULActToAccSeedDataProvider()
            : base(e => new { e.RuleId, e.AccId })
        {
        }

        public override IList<SeedItem<RULActToAcc>> GetEntities()
        {
            var supportAccount = db.Set<CORAccount>()
                .FirstOrDefault(x => x.Login == "support@helpdesk.example");

            var seedItems = new List<SeedItem<RULActToAcc>>();

            if (supportAccount != null)
            {
                seedItems
                    .New(new RULActToAcc
                    {
                        RuleId = 6, // SendEmailAchievementUpdated
                        AccId = supportAccount.Id
                    })
                    .New(new RULActToAcc
                    {
                        RuleId = 7, // PushNotificationAchievementUpdated
                        AccId = supportAccount.Id
                    });
            }

            // Alert rule (11) - include all accounts that have targeted rules for rule 6
            var alertRecipientAccountIds = db.Set<RULActToAcc>()
                .Where(x => x.RuleId == 6)
                .Select(x => x.AccId)
                .Distinct()
                .ToList();

            // The rule-6 query reads stored rows only, not the items built above, so on a first
            // run with an empty table this fallback gives rule 11 the support account. Stored
            // rule-6 rows for accounts 3, 3 and 5 would instead yield two rule-11 items, for
            // accounts 3 and 5.
            if (alertRecipientAccountIds.Count == 0 && supportAccount != null)
            {
                alertRecipientAccountIds.Add(supportAccount.Id);
            }

            foreach (var accId in alertRecipientAccountIds)
            {
                seedItems.New(new RULActToAcc
                {
                    RuleId = 11, // GenerateAlertAchievementUpdated
                    AccId = accId
                });
            }

            // With no support account and no stored rule-6 rows, the list comes back empty.
            return seedItems;
        }
    }
}
