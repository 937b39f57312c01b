/*
 * Describes one achievement row with its dates, progress, status, type, primary owner, approval
 * counts and review state. The owner's relation to the current user arrives as OwnerDegree and
 * OwnerDirection. The computed flags IsOwner and IsManagerOfOwner read OwnerDirection alone, so
 * they follow whatever value it is given. Fields marked NotMapped are skipped by mappers that
 * honor that attribute, and the caller must set them.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Contract.Dtos
{
    public class SqlAchItemDto
    {
        public int Id { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// No range is enforced here on Complete or Priority.
        /// </summary>
        public int? Complete { get; set; }
        public int? Priority { get; set; }
        public int StatusId { get; set; }
        public string? StatusColor { get; set; } = null;
        public string? StatusTitle { get; set; } = null;
        public bool StatusOpen { get; set; }
        public bool StatusReqApproveNote { get; set; }
        public int StatusOrder { get; set; }
        public int TypeId { get; set; }
        public string? TypeTitle { get; set; }
        public bool TypeReqApproveNote { get; set; }
        public int OwnerCount { get; set; } = 0;
        /// <summary>
        /// The owner fields are all nullable, so a row can carry no owner, while OwnerCount
        /// defaults to zero.
        /// </summary>
        public int? OwnerId { get; set; }
        public string? OwnerTitle { get; set; }
        public string? OwnerLastName { get; set; }
        public bool? OwnerActive { get; set; }
        public string? OwnerStatusColor { get; set; }
        public bool? OwnerAccountActive { get; set; } = null;

        /// <summary>
        /// Degree of the current user from the owner of this achievement.
        /// Only populated when ownership is accessible (i.e., not Object-only mask).
        /// This value can be `null` if the mask is set to "Open-only".
        /// </summary>
        public int? OwnerDegree { get; set; }

        /// <summary>
        /// The direction of the degree:
        /// - non-null value of 0 indicates the "current user" is the owner
        /// - non-null value of 1 indicates the "owner" is an ancestor for "current user"
        /// - non-null value of 2 indicates the "owner" is a descendant for "current user"
        /// - `null` usually indicates the mask is set to "Open" and there is no ancestry relationship ("Degree") to consider
        /// </summary>
        public int? OwnerDirection { get; set; }

        /// <summary>True when the current user is the achievement's organizational owner (OwnerDirection == 0).</summary>
        public bool IsOwner => OwnerDirection == 0;

        /// <summary>True when the current user is a manager of the achievement's organizational owner (OwnerDirection == 2).</summary>
        public bool IsManagerOfOwner => OwnerDirection == 2;
        public int RangePointsCount { get; set; } = 0;
        public bool Approved { get; set; }
        /// <summary>
        /// Approval state is kept both in the bool Approved and in the enum Approve; nothing here
        /// ties the two together, so both must be set.
        /// </summary>
        public Enums.ApproveStatus Approve { get; set; }
        public int PendingApprovalCount { get; set; }
        public int ApprovedCount { get; set; }
        public bool HideApproval { get; set; }
        public bool Confirm { get; set; }
        /// <summary>
        /// Non-stored field: caller decides whether this row's pending ApproveNotes
        /// constitute a meaningful "Overdue" signal for ranking (i.e. the row's open
        /// note's last update is older than its most recent operational edit).
        /// </summary>
        [NotMapped]
        public bool OverdueIndicators { get; set; }
        /// <summary>
        /// A stored count, unlike the NotMapped flag above it, which the caller sets.
        /// </summary>
        public int OverdueIndicatorsCount { get; set; }
        [NotMapped]
        public int Version { get; set; } = 0;
        public DateTime ModifiedAt { get; set; }
        public int SuggestionCount { get; set; }
        public bool NoFutureExpectedIndicators { get; set; }
        public bool NoAchLinkedAbove { get; set; }
        public bool NoAchLinkedBelow { get; set; }
        public bool HasDeliverable { get; set; }
        // Review-status columns (LT_AchievementReviewStatus); NULL when no one has flagged for review
        public int? ReviewStatusId { get; set; }
        public string? ReviewStatusColor { get; set; }
        public string? ReviewStatusTitle { get; set; }
        /// <summary>
        /// Nullable, unlike StatusOpen, so it can be absent together with the other review columns.
        /// </summary>
        public bool? ReviewStatusOpen { get; set; }
    }
}
