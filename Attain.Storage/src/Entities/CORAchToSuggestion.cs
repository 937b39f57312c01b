/*
 * Links a CORAch to a REFSuggestion through two keys. The history override copies both keys into
 * CORAchToSuggestionHistory, so each snapshot records exactly which pair was linked.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities {

	public class CORAchToSuggestion : LinkWithHistory<CORAchToSuggestionHistory> {
		[ForeignKey("Ach")]
		public int AchId { get; set; }
		[ForeignKey("Suggestion")]
		public int SuggestionId { get; set; }
		//Defining-navigation-property
		public virtual CORAch Ach { get; set; }
		public virtual REFSuggestion Suggestion { get; set; }

		//history
		protected override void OnCreateLinkHistory(CORAchToSuggestionHistory history) {
			history.AchId = AchId;
			history.SuggestionId = SuggestionId;
		}
	}
	public class CORAchToSuggestionHistory : LinkHistory {
		public int AchId { get; set; }
		public int SuggestionId { get; set; }
	}
}
