/*
 * Links a parent individual to a child individual under a role and link type, and copies these ids
 * into a CORIndToIndHistory row.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    /// <summary>
    /// The triple braces make each interpolated segment a literal placeholder for the debugger, so
    /// a link with ParentId 5 and ChildId 9 shows as "Ind1=5, Ind2=9, …".
    /// </summary>
    [System.Diagnostics.DebuggerDisplay($"Ind1={{{nameof(ParentId)}}}, Ind2={{{nameof(ChildId)}}}, R={{{nameof(RoleId)}}}, LT={{{nameof(LinkTypeId)}}}")]
    public class CORIndToInd : LinkWithHistory<CORIndToIndHistory>
    {
        [ForeignKey("Child")]
        public int ChildId { get; set; }
        [ForeignKey("Parent")]
        public int ParentId { get; set; }
        [ForeignKey("Role")]
        public int RoleId { get; set; }
        /// <summary>
        /// Unlike the other three ids, LinkTypeId has no ForeignKey attribute and no navigation
        /// property.
        /// </summary>
        public int LinkTypeId { get; set; }
        public virtual CORInd Child { get; set; }
        public virtual CORInd Parent { get; set; }
        public virtual SECRole Role { get; set; }
        /// <summary>
        /// Each assignment is independent, so the order of the four copies does not matter.
        /// </summary>
        protected override void OnCreateLinkHistory(CORIndToIndHistory history)
        {
            history.ChildId = ChildId;
            history.ParentId = ParentId;
            history.LinkTypeId = LinkTypeId;
            history.RoleId = RoleId;
        }
    }
    public class CORIndToIndHistory : LinkHistory
    {
        public int ChildId { get; set; }
        public int ParentId { get; set; }
        public int RoleId { get; set; }
        public int LinkTypeId { get; set; }
    }
}
