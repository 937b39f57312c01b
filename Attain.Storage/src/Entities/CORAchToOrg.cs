/*
 * Links a CORAch to a COROrg through two keys. The history override copies both keys into
 * CORAchToOrgHistory, so each snapshot records exactly which pair was linked.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities {

	public class CORAchToOrg: LinkWithHistory<CORAchToOrgHistory> {
		[ForeignKey("Ach")]
		public int AchId { get; set; }
		[ForeignKey("Org")]
		public int OrgId { get; set; }
		//Defining-navigation-property
		public virtual CORAch Ach { get; set; }
		public virtual COROrg Org { get; set; }

		//history
		protected override void OnCreateLinkHistory(CORAchToOrgHistory history) {
			history.AchId = AchId;
			history.OrgId = OrgId;
		}
	}
	//DATABASE HISTORY TABLE
	public class CORAchToOrgHistory: LinkHistory {
		public int AchId {get;set;}
		public int OrgId {get;set;}
	}
}
