/*
 * Links an individual to an organisation under a role. Unlike the other link entities here, it
 * carries no LinkTypeId, so its history row holds only the three ids copied in
 * OnCreateLinkHistory.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class CORIndToOrg: LinkWithHistory<CORIndToOrgHistory>
    {
        [ForeignKey("Ind")]
        public int IndId { get; set; }
        [ForeignKey("Org")]
        public int OrgId { get; set; }
        [ForeignKey("Role")]
        public int RoleId { get; set; }

        public virtual CORInd Ind { get; set; }
        public virtual COROrg Org { get; set; }
        public virtual SECRole Role { get; set; }
        protected override void OnCreateLinkHistory(CORIndToOrgHistory history)
        {
            history.IndId = IndId;
            history.OrgId = OrgId;
            history.RoleId = RoleId;
        }
    }
    public class CORIndToOrgHistory : LinkHistory
    {
        public int IndId { get; set; }
        public int OrgId { get; set; }
        public int RoleId { get; set; }
    }
}
