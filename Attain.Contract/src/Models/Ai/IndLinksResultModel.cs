/*
 * Gathers every link of one individual into three lists, which start empty rather than null, with
 * flags telling whether linked individuals and linked achievements are enabled.
 */
namespace Attain.Contract.Models.Ai
{
    public class IndLinksResultModel
    {
        public int IndId { get; set; }
        public bool LinkedIndividualsEnabled { get; set; }
        public bool LinkedAchievementsEnabled { get; set; }
        public IList<IndLinkedIndividualItemModel> Individuals { get; set; } = new List<IndLinkedIndividualItemModel>();
        public IList<IndLinkedAchievementItemModel> Achievements { get; set; } = new List<IndLinkedAchievementItemModel>();
        public IList<LinkedOrgItemModel> Organizations { get; set; } = new List<LinkedOrgItemModel>();
    }
}
