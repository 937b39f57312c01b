/*
 * Links a CORAch to a CORNote through two keys. The history override copies both keys into
 * CORAchToNoteHistory, so each snapshot records exactly which pair was linked.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities {

	public class CORAchToNote: LinkWithHistory<CORAchToNoteHistory> {
		[ForeignKey("Ach")]
		public int AchId { get; set; }
		[ForeignKey("Note")]
		public int NoteId { get; set; }
		//Defining-navigation-property
		public virtual CORAch Ach { get; set; }
		public virtual CORNote Note { get; set; }

		//history
		protected override void OnCreateLinkHistory(CORAchToNoteHistory history) {
			history.AchId = AchId;
			history.NoteId = NoteId;
		}
	}
	//DATABASE HISTORY TABLE
	public class CORAchToNoteHistory: LinkHistory {
		public int AchId {get;set;}
		public int NoteId {get;set;}
	}
}
