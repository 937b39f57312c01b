/*
 * Summarizes items linked to a network item: achievement totals with a restricted count, an
 * individual total, and lists of achievements, individuals and organizations.
 */
namespace Attain.Contract.Models

{

    public class NetworkLinkedItemsModel
    {
        public int AchievementsTotal { get; set; }
        public int AchievementsRestricted { get; set; }
        public int IndividualsTotal { get; set; }
        /// <summary>
        /// All three lists start empty rather than null.
        /// </summary>
        public IList<NetworkLinkedItemModel> Achievements { get; set; } = new List<NetworkLinkedItemModel>();
        public IList<NetworkLinkedItemModel> Individuals { get; set; } = new List<NetworkLinkedItemModel>();
        public IList<NetworkLinkedItemModel> Organizations { get; set; } = new List<NetworkLinkedItemModel>();
    }

}
