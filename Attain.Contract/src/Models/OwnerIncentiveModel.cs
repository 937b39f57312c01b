/*
 * Links an individual to an achievement with an optional incentive value.
 */
namespace Attain.Contract.Models

{

    public class OwnerIncentiveModel
    {
        public int AchievementId { get; set; }
        public int IndividualId { get; set; }
        public int? Incentive { get; set; }
    }

}
