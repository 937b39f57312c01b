/*
 * Describes achievements linked to an individual, with their link type and group, and
 * organizations linked by id and title.
 */
namespace Attain.Contract.Models.Ai
{
    public class IndLinkedAchievementItemModel
    {
        public int AchId { get; set; }
        // "Parent"/"Child" from the lookup entry's title; Group is the lookup's localized title ("Ancestor(s)"/"Descendant(s)")
        public string LinkType { get; set; }
        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public string Group { get; set; } = string.Empty;
    }

    public class LinkedOrgItemModel
    {
        public int OrgId { get; set; }
        public string Title { get; set; }
    }
}
