/*
 * Link between a parent and a child core item, with ids, type names and type ids for both ends,
 * the link type and character, separation, an optional effort range and incentive, and optionally
 * the full parent and child models.
 */
namespace Attain.Contract.Models
{
    public class CoreItemLinkModel
    {
        public int ParentId { get; set; }
        public int ChildId { get; set; }
        public string ParentType { get; set; }
        public string ChildType { get; set; }
        public int ParentTypeId { get; set; }
        public int ChildTypeId { get; set; }
        public int LinkTypeId { get; set; }
        public int Separation { get; set; }
        public string LinkTypeCharacter { get; set; }
        public bool WaitForAchLinks { get; set; }

        public int OldParentId { get; set; }

        /// <summary>
        /// MinEffort, MaxEffort and Incentive are nullable, so an unset value stays distinct from
        /// zero.
        /// </summary>
        public int? MinEffort { get; set; }
        public int? MaxEffort { get; set; }
        public int? Incentive { get; set; }

        public CoreItemModel Parent { get; set; }
        public CoreItemModel Child { get; set; }
    }
}
