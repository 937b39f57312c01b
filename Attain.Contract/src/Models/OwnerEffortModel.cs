/*
 * Links an individual to an achievement with optional minimum and maximum effort values.
 */
namespace Attain.Contract.Models

{

    public class OwnerEffortModel
    {
        public int AchievementId { get; set; }
        public int IndividualId { get; set; }
        public int? MinEffort { get; set; }
        public int? MaxEffort { get; set; }
    }

}
