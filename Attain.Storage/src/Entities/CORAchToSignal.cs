/*
 * Links a CORAch to a CORSignal through two keys. The history override copies SignalId and AchId
 * into CORAchToSignalHistory, whose fields mirror the link one-to-one.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities {

	public class CORAchToSignal: LinkWithHistory<CORAchToSignalHistory> {
		[ForeignKey("Signal")]
		public int SignalId { get; set; }
		[ForeignKey("Ach")]
		public int AchId { get; set; }
		//Defining-navigation-property
		public virtual CORAch Ach { get; set; }
		public virtual CORSignal Signal { get; set; }

		//history
		protected override void OnCreateLinkHistory(CORAchToSignalHistory history) {
			history.SignalId = SignalId;
			history.AchId = AchId;
		}
	}
	//DATABASE HISTORY TABLE
	public class CORAchToSignalHistory: LinkHistory {
		public int SignalId {get;set;}
		public int AchId {get;set;}
	}
}
