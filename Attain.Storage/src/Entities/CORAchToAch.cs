/*
 * Links one CORAch to another as child and parent, with a link type number. The history override
 * copies all three values into CORAchToAchHistory.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities {

	public class CORAchToAch: LinkWithHistory<CORAchToAchHistory> {
		[ForeignKey("Child")]
		public int ChildId { get; set; }
		[ForeignKey("Parent")]
		public int ParentId { get; set; }
		public int LinkTypeId { get; set; }
		//Defining-navigation-property
		public virtual CORAch Child { get; set; }
		public virtual CORAch Parent { get; set; }

		//history
		protected override void OnCreateLinkHistory(CORAchToAchHistory history) {
			history.ChildId = ChildId;
			history.ParentId = ParentId;
			history.LinkTypeId = LinkTypeId;
		}
	}

	public class CORAchToAchHistory: LinkHistory {
		public int ChildId {get;set;}
		public int ParentId {get;set;}
		public int LinkTypeId {get;set;}
	}
}
