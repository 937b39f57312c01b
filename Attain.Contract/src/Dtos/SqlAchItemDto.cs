/*
 * Flat Ach row that carries the item's own fields together with status, type, owner, approval and
 * review columns, so a single row holds everything about one item. Two computed flags are derived
 * from OwnerDirection. Two properties marked NotMapped are excluded from Entity Framework mapping.
 */
using Attain.Contract.Enums;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Contract.Dtos
{
	public class SqlAchItemDto
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public DateTime? StartDate { get; set; }
		public DateTime? EndDate { get; set; }
		public int? Complete { get; set; }
		public int? Priority { get; set; }
		public int StatusId { get; set; }
		public string StatusColor { get; set; }
		public string StatusTitle { get; set; }
		public bool StatusOpen { get; set; }
		public bool StatusReqApproveNote { get; set; }
		public int StatusOrder { get; set; }
		public int TypeId { get; set; }
		public string TypeTitle { get; set; }
		public bool TypeReqApproveNote { get; set; }
		public int OwnerCount { get; set; }
		public int? OwnerId { get; set; }
		public string OwnerTitle { get; set; }
		public string OwnerLastName { get; set; }
		public bool? OwnerActive { get; set; }
		public string OwnerStatusColor { get; set; }
		public bool? OwnerAccountActive { get; set; }
		public int? OwnerDegree { get; set; }
		public int? OwnerDirection { get; set; }
		public int RangePointsCount { get; set; }
		public bool Approved { get; set; }
		public ApproveStatus Approve { get; set; }
		public int PendingApprovalCount { get; set; }
		public int ApprovedCount { get; set; }
		public bool HideApproval { get; set; }
		public bool Confirm { get; set; }
		/// <summary>
		/// True only when OwnerDirection is 0. A null direction makes both this flag and
		/// IsManagerOfOwner false, because comparing a null int? with a number yields false.
		/// </summary>
		public bool IsOwner => OwnerDirection == 0;
		/// <summary>
		/// True only for direction 2. A direction of 1, or any value other than 0 or 2, sets
		/// neither flag.
		/// </summary>
		public bool IsManagerOfOwner => OwnerDirection == 2;
		public int OverdueIndicatorsCount { get; set; }
		public DateTime ModifiedAt { get; set; }

		public int SuggestionCount { get; set; }
		public bool NoFutureExpectedIndicators { get; set; }

		public bool NoAchLinkedAbove { get; set; }
		public bool NoAchLinkedBelow { get; set; }
		public bool HasDeliverable { get; set; }

		public int? ReviewStatusId { get; set; }
		public string ReviewStatusColor { get; set; }
		public string ReviewStatusTitle { get; set; }
		public bool? ReviewStatusOpen { get; set; }

		/// <summary>
		/// NotMapped keeps Entity Framework from reading or writing this property, so it stays
		/// false after loading unless it is assigned later. It is separate from the mapped
		/// OverdueIndicatorsCount.
		/// </summary>
		[NotMapped]
		public bool OverdueIndicators { get; set; }
		/// <summary>
		/// Also excluded from mapping, so it stays 0 unless it is set after the row is loaded.
		/// </summary>
		[NotMapped]
		public int Version { get; set; }
	}
}
