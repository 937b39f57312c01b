/*
 * Links a CORAch to a CORObject and carries a Guid on the link. The history override copies both
 * keys and the Guid into CORAchToObjectHistory.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities {

	public class CORAchToObject: LinkWithHistory<CORAchToObjectHistory> {
		[ForeignKey("Ach")]
		public int AchId { get; set; }
		[ForeignKey("Object")]
		public int ObjectId { get; set; }
		/// <summary>
		/// The Guid is copied into the snapshot along with the two keys, so it is part of what
		/// history records for the link.
		/// </summary>
		public Guid Guid {get;set;}
		//Defining-navigation-property
		public virtual CORAch Ach { get; set; }
		public virtual CORObject Object { get; set; }

		//history
		protected override void OnCreateLinkHistory(CORAchToObjectHistory history) {
			history.AchId = AchId;
			history.ObjectId = ObjectId;
			history.Guid = Guid;
		}
	}
	//DATABASE HISTORY TABLE
	public class CORAchToObjectHistory: LinkHistory {
		public int AchId {get;set;}
		public int ObjectId {get;set;}
		public Guid Guid {get;set;}
	}
}
