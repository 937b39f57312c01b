/*
 * Defines the main tracked record and its snapshot type. The record holds dates, a status, a type,
 * agreement counts, approval and review fields, and navigation collections to its link entities.
 * OnCreateHistory copies the current scalar values into a CORAchHistory row.
 * RevertFieldFromHistory and RevertFieldFromApprovalTable write one named field back, either from
 * an earlier snapshot or from a string value. Both revert methods only change the object in
 * memory, so the caller must save. Field names must match property names exactly, because the
 * switches compare strings case-sensitively.
 */
using Attain.Storage.Contract;
using Attain.Contract.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities {
	public class CORAch : VersionableWithHistory<CORAchHistory> {
		public override int Id { get; set; }
		public string Title { get; set; }
		public DateTime? StartDate { get; set; }
		public DateTime? EndDate { get; set; }
		public DateTime? NextDate { get; set; }
		public string Description { get; set; }
		[ForeignKey("Status")]
		public int StatusId { get; set; }
		public virtual REFStatus Status { get; set; }
		[ForeignKey("ItemType")]
		public int TypeId { get; set; }
		public virtual REFType ItemType { get; set; }
		//Whether or not the approval card for the record will show
		public bool HideApproval { get; set; }
		public bool Agree { get; set; }
		public int AgreeCount { get; set; }
		public int PendingAgreeCount { get; set; }
		//Whether or not the mentor has approved the requested changes
		public ApproveStatus Approve { get; set; }
		public int Complete { get; set; }
		public int? Priority { get; set; }
		public int Level { get; set; }
		public bool Confirm { get; set; }
		//Defining-navigation-property
		[ForeignKey("Workspace")]
		public int? WorkspaceId { get; set; }
		public virtual CORWorkspace Workspace { get; set; }
		public int? OriginId { get; set; }
		[ForeignKey("Image")]
		public int? ImageId { get; set; }
		public virtual AchImage Image { get; set; }
		/// <summary>
		/// Status and ReviewStatus both point at REFStatus, so these ForeignKey attributes are what
		/// keep the two relationships apart.
		/// </summary>
		[ForeignKey("ReviewStatus")]
		public int? ReviewStatusId { get; set; }
		public virtual REFStatus ReviewStatus { get; set; }
		public bool InReview { get; set; }
		public string Review { get; set; }
		public int SuggestionCount { get; set; }
		//Defining-many-navigation-properties
		public virtual ICollection<CORAchToInd> AchToIndExplicit { get; set; }
		public virtual ICollection<CORAchToNote> AchToNote { get; set; }
		public virtual ICollection<CORAchToAchIndicator> AchToIndicator { get; set; }
		public virtual ICollection<CORAchToAchDeliverable> AchToDeliverable { get; set; }
		public virtual ICollection<CORAchToSuggestion> AchToSuggestion { get; set; }

		/// <summary>
		/// OnCreateHistory does not copy Id, so the record key reaches the snapshot separately;
		/// CORAchHistory offers SetRecordId to store it.
		/// </summary>
		public override int GetRecordId() => Id;

		//history
		protected override void OnCreateHistory(CORAchHistory history) {
			// Id and HideApproval are not among the copied fields; every other scalar property
			// listed on the entity is copied one-to-one.
			history.Title = Title;
			history.StartDate = StartDate;
			history.EndDate = EndDate;
			history.NextDate = NextDate;
			// A loaded navigation's Id is preferred over the scalar key, so a reassigned
			// navigation not yet synced to StatusId is what gets recorded. For example, StatusId 3
			// with Status.Id 7 records 7, and a null Status records 3. TypeId follows the same
			// rule.
			history.StatusId = Status?.Id ?? StatusId;
			history.TypeId = ItemType?.Id ?? TypeId;
			history.Agree = Agree;
			history.AgreeCount = AgreeCount;
			history.PendingAgreeCount = PendingAgreeCount;
			history.Approve = Approve;
			history.Description = Description;
			history.Complete = Complete;
			history.Priority = Priority;
			history.Level = Level;
			history.WorkspaceId = WorkspaceId;
			history.OriginId = OriginId;
			history.ImageId = ImageId;
			history.ReviewStatusId = ReviewStatusId;
			history.InReview = InReview;
			history.Review = Review;
			history.Confirm = Confirm;
			history.SuggestionCount = SuggestionCount;
		}
		/// <summary>
		/// Copies the single field named by fieldName from an earlier snapshot onto corAch. An
		/// unknown or differently cased name, such as "title", matches nothing and leaves corAch
		/// unchanged.
		/// </summary>
		public static void RevertFieldFromHistory(string fieldName, CORAchHistory prev, CORAch corAch) {
			switch (fieldName) {
				case "Title":
					corAch.Title = prev.Title;
					break;
				case "StartDate":
					corAch.StartDate = prev.StartDate;
					break;
				case "EndDate":
					corAch.EndDate = prev.EndDate;
					break;
				case "NextDate":
					corAch.NextDate = prev.NextDate;
					break;
				case "StatusId":
					// Only the scalar key is restored here; the Status navigation property on
					// corAch is not touched.
					corAch.StatusId = prev.StatusId;
					break;
				case "TypeId":
					corAch.TypeId = prev.TypeId;
					break;
				case "Agree":
					corAch.Agree = prev.Agree;
					break;
				case "AgreeCount":
					// The snapshot declares this field nullable while the entity does not, so a
					// null falls back to the current value. For example, prev.AgreeCount null with
					// corAch.AgreeCount 5 leaves 5, and prev.AgreeCount 2 sets 2.
					corAch.AgreeCount = prev.AgreeCount ?? corAch.AgreeCount;
					break;
				case "PendingAgreeCount":
					corAch.PendingAgreeCount = prev.PendingAgreeCount;
					break;
				case "Approve":
					corAch.Approve = prev.Approve;
					break;
				case "Description":
					corAch.Description = prev.Description;
					break;
				case "Complete":
					corAch.Complete = prev.Complete;
					break;
				case "Priority":
					corAch.Priority = prev.Priority;
					break;
				case "Level":
					corAch.Level = prev.Level;
					break;
				case "WorkspaceId":
					corAch.WorkspaceId = prev.WorkspaceId;
					break;
				case "OriginId":
					corAch.OriginId = prev.OriginId;
					break;
				case "ImageId":
					corAch.ImageId = prev.ImageId;
					break;
				case "ReviewStatusId":
					corAch.ReviewStatusId = prev.ReviewStatusId;
					break;
				case "InReview":
					// The same null fallback as AgreeCount applies here and to Confirm and
					// SuggestionCount.
					corAch.InReview = prev.InReview ?? corAch.InReview;
					break;
				case "Review":
					corAch.Review = prev.Review;
					break;
				case "Confirm":
					corAch.Confirm = prev.Confirm ?? corAch.Confirm;
					break;
				case "SuggestionCount":
					corAch.SuggestionCount = prev.SuggestionCount ?? corAch.SuggestionCount;
					break;
				default:
					// No existing field matched (may belong to other table)
					break;
			}
		}
		/// <summary>
		/// Applies one field from its string form, parsing the text into the property's type.
		/// DateTime.Parse and int.Parse use the current culture. Malformed text throws
		/// FormatException, and null text for a non-nullable number or bool throws
		/// ArgumentNullException before anything is assigned.
		/// </summary>
		public static void RevertFieldFromApprovalTable(string fieldName, string fieldValue, CORAch corAch) {
			switch (fieldName) {
				case "Title":
					corAch.Title = fieldValue;
					break;
				case "StartDate":
					// For the nullable dates, null or empty text clears the value; any other text
					// must parse, or the call throws.
					corAch.StartDate = !string.IsNullOrEmpty(fieldValue) ? DateTime.Parse(fieldValue) : null;
					break;
				case "EndDate":
					corAch.EndDate = !string.IsNullOrEmpty(fieldValue) ? DateTime.Parse(fieldValue) : null;
					break;
				case "NextDate":
					corAch.NextDate = !string.IsNullOrEmpty(fieldValue) ? DateTime.Parse(fieldValue) : null;
					break;
				case "StatusId":
					// Non-nullable numbers have no empty-text case. An empty string "" throws
					// FormatException here, while Priority, WorkspaceId and the other nullable ids
					// turn "" into null.
					corAch.StatusId = int.Parse(fieldValue);
					break;
				case "TypeId":
					corAch.TypeId = int.Parse(fieldValue);
					break;
				case "Agree":
					// bool.Parse accepts "True" or "false" in any letter case, with surrounding
					// whitespace allowed; text such as "1" or "yes" throws.
					corAch.Agree = bool.Parse(fieldValue);
					break;
				case "AgreeCount":
					corAch.AgreeCount = int.Parse(fieldValue);
					break;
				case "PendingAgreeCount":
					corAch.PendingAgreeCount = int.Parse(fieldValue);
					break;
				case "Description":
					// Whitespace-only text, such as "  ", becomes null here, whereas Title and
					// Review take the string exactly as given, including empty; null! only
					// silences the nullable warning.
					corAch.Description = string.IsNullOrWhiteSpace(fieldValue) ? null! : fieldValue;
					break;
				case "Complete":
					corAch.Complete = int.Parse(fieldValue);
					break;
				case "Priority":
					corAch.Priority = !string.IsNullOrEmpty(fieldValue) ? int.Parse(fieldValue) : null;
					break;
				case "Level":
					corAch.Level = int.Parse(fieldValue);
					break;
				case "WorkspaceId":
					corAch.WorkspaceId = !string.IsNullOrEmpty(fieldValue) ? int.Parse(fieldValue) : null;
					break;
				case "OriginId":
					corAch.OriginId = !string.IsNullOrEmpty(fieldValue) ? int.Parse(fieldValue) : null;
					break;
				case "ImageId":
					corAch.ImageId = !string.IsNullOrEmpty(fieldValue) ? int.Parse(fieldValue) : null;
					break;
				case "ReviewStatusId":
					corAch.ReviewStatusId = !string.IsNullOrEmpty(fieldValue) ? int.Parse(fieldValue) : null;
					break;
				case "InReview":
					corAch.InReview = bool.Parse(fieldValue);
					break;
				case "Review":
					corAch.Review = fieldValue;
					break;
				case "Confirm":
					corAch.Confirm = bool.Parse(fieldValue);
					break;
				case "SuggestionCount":
					corAch.SuggestionCount = int.Parse(fieldValue);
					break;
				default:
					// No existing field matched (may belong to other table)
					break;
			}
		}
	}
	
	//DATABASE HISTORY TABLE
	public class CORAchHistory : History {
		public int Id { get; set; }
		public string Title { get; set; }
		public DateTime? StartDate { get; set; }
		public DateTime? EndDate { get; set; }
		public DateTime? NextDate { get; set; }
		public string Description { get; set; }
		public int StatusId { get; set; }
		public int TypeId { get; set; }
		public bool Agree { get; set; }
		/// <summary>
		/// AgreeCount, Confirm, InReview and SuggestionCount are nullable on the snapshot but not
		/// on CORAch. That difference is why RevertFieldFromHistory uses ?? for these four.
		/// </summary>
		public int? AgreeCount { get; set; }
		public int PendingAgreeCount { get; set; }
		public ApproveStatus Approve { get; set; }
		public int Complete { get; set; }
		public int? Priority { get; set; }
		public int Level { get; set; }
		public bool? Confirm { get; set; }
		public int? WorkspaceId { get; set; }
		public int? OriginId { get; set; }
		public int? ImageId { get; set; }
		public int? ReviewStatusId { get; set; }
		public bool? InReview { get; set; }
		public string Review { get; set; }
		public int? SuggestionCount { get; set; }

		/// <summary>
		/// Writes the source record's key into Id, which OnCreateHistory leaves unset.
		/// </summary>
		public override void SetRecordId(int id) => Id = id;
	}
}
