/*
 * Links a CORAch to an AchIndicator through two keys. The history override copies both keys into
 * CORAchToAchIndicatorHistory, which holds only those two values besides what its base type adds.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities {

	public class CORAchToAchIndicator: LinkWithHistory<CORAchToAchIndicatorHistory> {
		[ForeignKey("Ach")]
		public int AchId { get; set; }
		[ForeignKey("Indicator")]
		public int IndicatorId { get; set; }
		//Defining-navigation-property
		public virtual CORAch Ach { get; set; }
		public virtual AchIndicator Indicator { get; set; }

		//history
		protected override void OnCreateLinkHistory(CORAchToAchIndicatorHistory history) {
			history.AchId = AchId;
			history.IndicatorId = IndicatorId;
		}
	}

	//DATABASE HISTORY TABLE
	public class CORAchToAchIndicatorHistory: LinkHistory {
		public int AchId {get;set;}
		public int IndicatorId {get;set;}
	}
}
