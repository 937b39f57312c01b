/*
 * Assigns recipient roles to rules by pairing rule ids with REFWho rows looked up by code, keyed
 * on RuleId and WhoId. Rules 1 and 2 go to the direct manager, 3 and 5 to the owner, 4 to the
 * individual, and 9 and 10 to anybody.
 */
using Attain.Storage.Entities;
using Attain.Storage.Contract;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Storage.Seed
{
    [Export(typeof(ISeedDataProvider))]
    public class RULActToWhoSeedDataProvider : SeedDataProviderWithContextBase<RULActToWho, AttainDbContext>
    {
        public RULActToWhoSeedDataProvider()
            : base(x => new { x.RuleId, x.WhoId })
        {
        }

        public override IList<SeedItem<RULActToWho>> GetEntities()
        {
            // These lookups run against stored rows, so the REFWho codes must already be in the
            // database when this provider runs. Each result is dereferenced with the
            // null-forgiving operator, which only silences the compiler warning. A missing code
            // therefore surfaces as a NullReferenceException while the list is built.
            var anybody = db.Set<REFWho>().FirstOrDefault(x => x.InternalRef == "anybody");
            var owner = db.Set<REFWho>().FirstOrDefault(x => x.InternalRef == "owner");
            var directManager = db.Set<REFWho>().FirstOrDefault(x => x.InternalRef == "direct-manager");
            var individual = db.Set<REFWho>().FirstOrDefault(x => x.InternalRef == "individual");

            return new List<SeedItem<RULActToWho>>()
                .New(new RULActToWho
                {
                    RuleId = 1, // AchievementUpdatedByIndividual
                    WhoId = directManager!.Id
                })
                .New(new RULActToWho
                {
                    RuleId = 2, // AchievementUpdatedByDirectManager
                    WhoId = directManager!.Id
                })
                .New(new RULActToWho
                {
                    RuleId = 3, // AchievementEventOccurredInPast
                    WhoId = owner!.Id
                })
                .New(new RULActToWho
                {
                    RuleId = 4, // AchievementDateChanged
                    WhoId = individual!.Id
                })
                .New(new RULActToWho
                {
                    RuleId = 5, // AchievementProgress0
                    WhoId = owner!.Id
                })
                .New(new RULActToWho
                {
                    RuleId = 9, // NoteAddedOnAchievement
                    WhoId = anybody!.Id
                })
                .New(new RULActToWho
                {
                    RuleId = 10, // NoteUpdatedOnAchievement
                    WhoId = anybody!.Id
                });
        }
    }
}
