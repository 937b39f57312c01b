/*
 * Links a CORAch to an AchDeliverable. The history override copies both keys into
 * CORAchToAchDeliverableHistory, which stores nothing else.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities {

	public class CORAchToAchDeliverable: LinkWithHistory<CORAchToAchDeliverableHistory> {
		[ForeignKey("Ach")]
		public int AchId { get; set; }
		[ForeignKey("Deliverable")]
		public int DeliverableId { get; set; }
		//Defining-navigation-property
		public virtual CORAch Ach { get; set; }
		public virtual AchDeliverable Deliverable { get; set; }

		//history
		protected override void OnCreateLinkHistory(CORAchToAchDeliverableHistory history) {
			history.AchId = AchId;
			history.DeliverableId = DeliverableId;
		}
	}
}

//DATABASE HISTORY TABLE
public class CORAchToAchDeliverableHistory: Attain.Storage.Contract.LinkHistory {
	/// <summary>
	/// These properties belong to a history type declared in the global namespace, unlike the
	/// entity above, which sits in Attain.Storage.Entities.
	/// </summary>
	public int AchId {get;set;}
	public int DeliverableId {get;set;}
}
