/*
 * Integer counts keyed by a nullable Id, one per condition: missing links above or below, missing
 * dates, overdue items or indicators, missing deliverable, and pending approval or confirmation.
 * It also inherits the type and priority masks.
 */
namespace Attain.Contract.Dtos
{
	public class SqlAchSecondariesDto : SqlAchSecondaryTypesDto
	{
		public int? Id { get; set; }
		public int NoAchLinkedBelow { get; set; }
		public int NoAchLinkedAbove { get; set; }
		public int NoEndDate { get; set; }
		public int NoStartDate { get; set; }
		public int OverdueAchievements { get; set; }
		public int OverdueIndicators { get; set; }
		public int NoFutureExpectedIndicators { get; set; }
		public int NoDeliverable { get; set; }
		public int PendingApproval { get; set; }
		public int PendingConfirmation { get; set; }
		public int PendingFirstTimeApproval { get; set; }
	}
}
