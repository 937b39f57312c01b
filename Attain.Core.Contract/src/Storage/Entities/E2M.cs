/*
 * Static helpers on a partial entity class turn storage rows and raw values into display models
 * and labels. Link type ids map to HTML glyph references, role ids and names. Achievement and
 * achievement-to-individual history rows become per-field CoreItemHistoryModel change entries, and
 * ProcessHistoryItemApproval and AssignHistoryItemApproveValues then annotate those entries with
 * approval data. Notification rows become tiles whose navigation comes from
 * GetNotificationTileAction, and some tiles get a Template text added to their JSON payload. Note
 * author names are built from account and individual rows, and several methods query the passed
 * AttainDbContext on each call.
 */
using Attain.Storage;
using static Newtonsoft.Json.JsonConvert;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Attain.Storage.Entities;
using Attain.Contract.Models;
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Storage.Contract;


namespace Attain.Storage.Entities
{
	public partial class E2M
	{
		/// <summary>
		/// Returns an HTML numeric character reference used as the marker for a link type. Id 0
		/// gives an empty string, and any id other than 0, 2, 3 or 4 falls to the default
		/// reference.
		/// </summary>
		public static string LinkTypeIdToCharacter(int linkTypeId)
		{
			switch (linkTypeId)
			{
				case 0: return string.Empty;
				case 2: return "&#9673;";
				case 3: return "&#9675;";
				case 4: return "&#8710;";
				default: return "&#9679;";
			}
		}
		/// <summary>
		/// Viewer maps to role id 8 and Contributor to 7. Every other id, including unknown ones,
		/// maps to Const.OwnerRoleId.
		/// </summary>
		public static int LinkTypeIdToRoleId(int linkTypeId)
		{
			switch (linkTypeId)
			{
				case ApiConst.LinkType.Viewer: return 8;
				case ApiConst.LinkType.Contributor: return 7;
				default: return Const.OwnerRoleId;
			}
		}
		public static string SizeToLabelWithUnits(long size)
		{
			// Units step by 1024 and integer division truncates. For example, 1023 gives "1023B",
			// 1536 gives "1KB", and 1048575 gives "1023KB".
			return size < 1024 ? $"{size}B" : (size < 1024 * 1024 ? $"{size / 1024}KB" : $"{size / (1024 * 1024)}MB");
		}

		/// <summary>
		/// The checks run in order, so if two LinkType constants share a value, the earlier name
		/// wins. An id that matches none of them yields "Unknown (id)", for example "Unknown (99)".
		/// </summary>
		public static string GetAch2IndLinkTypeName(int id)
		{
			if (id == ApiConst.LinkType.Accountable) return "Accountable";
			if (id == ApiConst.LinkType.Contributor) return "Contributor";
			if (id == ApiConst.LinkType.Owner) return "Owner";
			if (id == ApiConst.LinkType.Viewer) return "Viewer";
			if (id == ApiConst.LinkType.Champion) return "Champion / Owner";
			if (id == ApiConst.LinkType.Stakeholder) return "Critical Stakeholder";
			if (id == ApiConst.LinkType.PrimaryResp) return "Primary Responsibility";
			if (id == ApiConst.LinkType.SecondaryResp) return "Secondary Responsibility";
			if (id == ApiConst.LinkType.Linked) return "Linked";
			return $"Unknown ({id})";
		}

		/// <summary>
		/// Matching is case-insensitive, and fieldName must be non-null because ToLower runs before
		/// the switch. The "description" title depends on the EnableDeliverableLabel setting read
		/// through db. Any other name keeps its text with the first letter upper-cased, so
		/// "priority" becomes "Priority" and an empty name stays empty.
		/// </summary>
		public static string FieldNameToTitle(AttainDbContext db, string fieldName)
		{
			switch (fieldName.ToLower())
			{
				case "title": return "Title";
				case "startdate": return "Start Date";
				case "enddate": return "End Date";
				case "nextdate": return "Next Date";
				case "typeid": return "Type";
				case "statusid": return "Status";
				case "description":
					var enableDeliverableLabel = db.Set<REFSetting>().GetSetting<bool>(x => x.EnableDeliverableLabel);
					return enableDeliverableLabel ? "Deliverable" : "Description";
				default: return string.IsNullOrEmpty(fieldName)
					? string.Empty
					: (fieldName.Length == 1 ? char.ToUpper(fieldName[0]).ToString() : char.ToUpper(fieldName[0]) + fieldName.Substring(1));
			}
		}

		/// <summary>
		/// Builds one tile per account-notification link, in input order. Each tile comes from the
		/// string-based overload, so the Template rewriting applies, and then Id and AchId are
		/// copied onto it. A link with no Notification passes a null ref and a null time, so
		/// OccurredAt becomes the current UTC time.
		/// </summary>
		public static List<NotificationTileModel> NotificationToTileModel(List<CORAccountToNotification> notifications, bool newSecurity)
		{
			var result = new List<NotificationTileModel>();
			foreach (var n in notifications)
			{
				var model = NotificationToTileModel(n.Notification?.InternalRef, n.Notification?.OccuredAt, newSecurity, n.Notification?.Data ?? string.Empty, n.Read, n.Dismissed, n.Flagged);
				model.Id = n.NotificationId;
				model.AchId = n.Notification?.AchId;
				result.Add(model);
			}
			return result;
		}

		/// <summary>
		/// This overload copies the fields straight across and does not rewrite Data with a
		/// Template. A missing Notification gives DateTime.MinValue here rather than the current
		/// time.
		/// </summary>
		public static NotificationTileModel NotificationToTileModel(CORAccountToNotification corAccountToNotification, bool newSecurity)
		{
			return new NotificationTileModel()
			{
				Id = corAccountToNotification.NotificationId,
				AchId = corAccountToNotification.Notification?.AchId,
				InternalRef = corAccountToNotification.Notification?.InternalRef,
				OccurredAt = corAccountToNotification.Notification?.OccuredAt ?? DateTime.MinValue,
				Action = GetNotificationTileAction(corAccountToNotification.Notification?.InternalRef, newSecurity),
				Data = corAccountToNotification.Notification?.Data,
				Read = corAccountToNotification.Read,
				Dismissed = corAccountToNotification.Dismissed,
				Flagged = corAccountToNotification.Flagged,
			};
		}

		/// <summary>
		/// A null occurredAt defaults to DateTime.UtcNow. For the four achievement and note refs,
		/// data must be JSON object text: it is parsed, a Template property is set, and the result
		/// is serialised back into Data. If parsing yields null, an AttainException is thrown.
		/// </summary>
		public static NotificationTileModel NotificationToTileModel(string internalRef, DateTime? occurredAt, bool newSecurity, string data, bool read = false, bool dismissed = false, bool flagged = false, ICollection<NotificationTileModel> children = null)
		{
			var model = new NotificationTileModel
			{
				InternalRef = internalRef,
				OccurredAt = occurredAt ?? DateTime.UtcNow,
				Action = GetNotificationTileAction(internalRef, newSecurity),
				Data = data,
				Read = read,
				Dismissed = dismissed,
				Flagged = flagged,
				Items = children,
			};
			if (model.InternalRef == NotificationConst.AchUpdated)
			{
				// Assigning Template on the parsed object adds the property or overwrites it.
				// Serialising then stores the enriched payload, so the tile's Data is the original
				// JSON plus Template.
				dynamic dynamicData = DeserializeObject(model.Data) ?? throw new AttainException("Dynamic data cannot be null in notification to tile conversion.");
				var template = "Achievement has been updated";
				dynamicData.Template = template;
				model.Data = SerializeObject(dynamicData);
			}
			else if (model.InternalRef == NotificationConst.AchCreated)
			{
				dynamic dynamicData = DeserializeObject(model.Data) ?? throw new AttainException("Dynamic data cannot be null in notification to tile conversion.");
				var template = "Achievement has been created";
				dynamicData.Template = template;
				model.Data = SerializeObject(dynamicData);
			}
			else if (model.InternalRef == NotificationConst.NoteAdded)
			{
				dynamic dynamicData = DeserializeObject(model.Data) ?? throw new AttainException("Dynamic data cannot be null in notification to tile conversion.");
				// The sentence takes LoggedInUser from the payload. If the payload has no such
				// property, the placeholder is filled with an empty value.
				var template = string.Format("Note has been created by {0}", dynamicData.LoggedInUser);
				dynamicData.Template = template;
				model.Data = SerializeObject(dynamicData);
			}
			else if (model.InternalRef == NotificationConst.NoteUpdated)
			{
				dynamic dynamicData = DeserializeObject(model.Data) ?? throw new AttainException("Dynamic data cannot be null in notification to tile conversion.");
				var template = string.Format("Note has been updated by {0}", dynamicData.LoggedInUser);
				dynamicData.Template = template;
				model.Data = SerializeObject(dynamicData);
			}

			return model;
		}

		/// <summary>
		/// Picks the navigation target for a notification ref. The overdue and pending-approval
		/// refs point at a list path ending in an id chosen by newSecurity; for example,
		/// AchEndDatesOverdue gives "/Achievements/List/21" when newSecurity is true and
		/// "/Achievements/List/40" otherwise. The achievement and note refs append a fixed
		/// filter-state string to the list path. Any other ref, including null, gets the plain list
		/// path.
		/// </summary>
		public static NotificationNavigationActionModel GetNotificationTileAction(string internalRef, bool newSecurity)
		{
			// The first helper puts the new-security or old id into the path. The second only
			// concatenates the given text onto the list path.
			Func<int, int, string> tryNewSecurityFavoriteIdElseOld = (int n, int o) => $"/Achievements/List/{(newSecurity ? n : o)}";
			Func<string, string> withFilterStateStr = (string filters) => $"/Achievements/List/" + filters;
			if (internalRef == NotificationConst.AchEndDatesOverdue)
			{
				return new NotificationNavigationActionModel
				{
					Type = NotificationActionType.Navigation,
					Layout = tryNewSecurityFavoriteIdElseOld(21, 40),
					FilterFavoriteId = newSecurity ? 21 : 40,
				};
			}
			else if (internalRef == NotificationConst.AchIndicatorsOverdue)
			{
				// Unlike the other overdue and approval cases, this one sets no favourite id, so
				// only the path carries the chosen id.
				return new NotificationNavigationActionModel
				{
					Type = NotificationActionType.Navigation,
					Layout = tryNewSecurityFavoriteIdElseOld(22, 51),
					FilterFavoriteId = null,
				};
			}
			else if (internalRef == NotificationConst.PendingApprovals)
			{
				return new NotificationNavigationActionModel
				{
					Type = NotificationActionType.Navigation,
					Layout = tryNewSecurityFavoriteIdElseOld(24, 46),
					FilterFavoriteId = newSecurity ? 24 : 46,
				};
			}
			else if (internalRef == NotificationConst.AchCreated || internalRef == NotificationConst.AchUpdated)
			{
				// AchCreated and AchUpdated share one filter string, while NoteAdded and
				// NoteUpdated each have their own. All three cases use the same favourite ids.
				return new NotificationNavigationActionModel
				{
					Type = NotificationActionType.Navigation,
					Layout = withFilterStateStr("eyJ2Ijo3LCJmZiI6Mywic2QiOiIyMDI0LTAxLTAxVDAwOjAwOjAwIiwiZWQiOiIyMDI0LTEyLTMxVDAwOjAwOjAwIiwia3MiOiIiLCJrbyI6WzFdLCJhdCI6WzEzLDIxLDUsNiwxMSwzLDIyLDksMTgsMjAsOCwxOSw3LDEwLDEyLDE0LDRdLCJycCI6W1sxLDAsdHJ1ZV0sWzIsLTEsdHJ1ZV0sWzMsLTEsdHJ1ZV0sWzQsLTEsdHJ1ZV0sWzUsLTEsdHJ1ZV0sWzYsLTEsdHJ1ZV0sWzcsLTEsdHJ1ZV0sWzgsLTEsdHJ1ZV0sWzksLTEsdHJ1ZV0sWzEwLC0xLHRydWVdXSwicnIiOls4XSwic28iOjExLCJzdCI6WzMsMiw5LDEsNF0sInNmIjpbMTJdLCJwZiI6bnVsbCwicHIiOltdLCJkZSI6ZmFsc2UsImlpIjpmYWxzZX0="),
					FilterFavoriteId = newSecurity ? 30 : 40,
				};
			}
			else if (internalRef == NotificationConst.NoteAdded)
			{
				return new NotificationNavigationActionModel
				{
					Type = NotificationActionType.Navigation,
					Layout = withFilterStateStr("eyJ2Ijo3LCJmZiI6MjcsInNkIjoiMjAyNC0wMS0wMVQwMDowMDowMCIsImVkIjoiMjAyNC0xMi0zMVQwMDowMDowMCIsImtzIjoiIiwia28iOlsxXSwiYXQiOlsyMSw2LDMsMjIsMTgsMjAsMTldLCJycCI6W1sxLDAsdHJ1ZV0sWzIsLTEsdHJ1ZV0sWzMsLTEsdHJ1ZV0sWzQsLTEsdHJ1ZV0sWzUsLTEsdHJ1ZV0sWzYsLTEsdHJ1ZV0sWzcsLTEsdHJ1ZV0sWzgsLTEsdHJ1ZV0sWzksLTEsdHJ1ZV0sWzEwLC0xLHRydWVdXSwicnIiOls4XSwic28iOjExLCJzdCI6WzMsMiw5LDEsNF0sInNmIjpbMTNdLCJwZiI6W10sInByIjpbXSwiZGUiOmZhbHNlLCJpaSI6ZmFsc2V9"),
					FilterFavoriteId = newSecurity ? 30 : 40,
				};
			}
			else if (internalRef == NotificationConst.NoteUpdated)
			{
				return new NotificationNavigationActionModel
				{
					Type = NotificationActionType.Navigation,
					Layout = withFilterStateStr("eyJ2Ijo3LCJmZiI6MjcsInNkIjoiMjAyNC0wMS0wMVQwMDowMDowMCIsImVkIjoiMjAyNC0xMi0zMVQwMDowMDowMCIsImtzIjoiIiwia28iOlsxXSwiYXQiOlsyMSw2LDMsMjIsMTgsMjAsMTldLCJycCI6W1sxLDAsdHJ1ZV0sWzIsLTEsdHJ1ZV0sWzMsLTEsdHJ1ZV0sWzQsLTEsdHJ1ZV0sWzUsLTEsdHJ1ZV0sWzYsLTEsdHJ1ZV0sWzcsLTEsdHJ1ZV0sWzgsLTEsdHJ1ZV0sWzksLTEsdHJ1ZV0sWzEwLC0xLHRydWVdXSwicnIiOls4XSwic28iOjExLCJzdCI6WzMsMiw5LDEsNF0sInNmIjpbMTRdLCJwZiI6W10sInByIjpbXSwiZGUiOmZhbHNlLCJpaSI6ZmFsc2V9"),
					FilterFavoriteId = newSecurity ? 30 : 40,
				};
			}
			// This is the fallback for unmatched refs. FilterFavoriteId keeps its default here.
			return new NotificationNavigationActionModel
			{
				Type = NotificationActionType.Navigation,
				Layout = "/Achievements/List"
			};
		}

		/// <summary>
		/// The data is parsed only to read AchId, and a payload that parses to null leaves AchId
		/// null. Action uses an "as" cast, so it is null unless GetNotificationTileAction returns a
		/// SuggestionNavigationActionTileModel.
		/// </summary>
		public static SuggestionItemModel DataToSuggestionItemModel(string internalRef, DateTime? occurredAt, bool newSecurity, string data)
		{
			dynamic dynamicData = DeserializeObject(data);
			return new SuggestionItemModel
			{
				InternalRef = internalRef,
				Action = GetNotificationTileAction(internalRef, newSecurity) as SuggestionNavigationActionTileModel,
				AchId = dynamicData?.AchId,
				Data = data,
				Title = "",
				Active = true,
			};
		}

		/// <summary>
		/// When proxyId is set, the name comes from that individual, or "Unknown proxy" if the
		/// individual is missing. Otherwise id 0 or an unknown account gives UnknownNoteAuthorName,
		/// an account without IndId gives its Login, and a linked individual gives GetIndTitle. The
		/// result is null if that individual row is gone.
		/// </summary>
		public static string GetIndNameByAccId(AttainDbContext db, int id, int? proxyId = null)
		{
			if (id == 0 && !(proxyId.HasValue && proxyId.HasValue)) return UnknownNoteAuthorName;
			CORInd? ind;

			if (proxyId.HasValue && proxyId.HasValue)
			{
				ind = db.Set<CORInd>().FirstOrDefault(x => x.Id == proxyId.Value);
				if (ind == null) return "Unknown proxy";
			}
			else
			{
				var acc = db.Set<CORAccount>().SingleByAccId(id);
				// A missing account returns here. Past this line acc is non-null, so the next line
				// returns Login only when IndId is unset.
				if ((acc?.Id ?? -1) == -1) return UnknownNoteAuthorName;
				if (acc == null || !acc.IndId.HasValue) return acc?.Login;

				ind = db.Set<CORInd>().FirstOrDefault(x => x.Id == acc.IndId);
			}

			if (ind == null) return null;
			return ind.GetIndTitle();
		}

		/// <summary>
		/// Placed between the saver's name and the proxied name by ComposeNoteAuthorName.
		/// </summary>
		public const string NoteAuthorOnBehalfOf = " on behalf of ";
		/// <summary>
		/// Used in place of a missing saver or a missing proxied individual.
		/// </summary>
		public const string UnknownNoteAuthorName = "Unknown";

		/// <summary>
		/// Returns the first non-empty value, in this order: the trimmed preferred name, then the
		/// trimmed first and last names joined by one space with empty parts skipped, then the
		/// trimmed login. For example, ("", "A", " B ", "x") gives "A B". Only spaces are trimmed,
		/// and the result is null when all the values are blank.
		/// </summary>
		public static string? FormatNotePersonName(string? preferredName, string? firstName, string? lastName, string? login)
		{
			var preferred = preferredName?.Trim(' ');
			if (!string.IsNullOrEmpty(preferred)) return preferred;

			var name = string.Join(" ", new[] { firstName?.Trim(' '), lastName?.Trim(' ') }.Where(part => !string.IsNullOrEmpty(part)));
			if (name.Length > 0) return name;

			var loginTrimmed = login?.Trim(' ');
			if (!string.IsNullOrEmpty(loginTrimmed)) return loginTrimmed;

			return null;
		}

		/// <summary>
		/// Appends the proxied name only when proxyId is set and differs from the saver's
		/// individual id. For example, a saver "A B" with saverIndId 3, proxyId 5 and a null
		/// proxiedName gives "A B on behalf of Unknown".
		/// </summary>
		public static string ComposeNoteAuthorName(string? saverName, int? saverIndId, int? proxyId, string? proxiedName)
		{
			string pureName = saverName ?? UnknownNoteAuthorName;

			// The note was not saved on behalf of someone.
			if (!proxyId.HasValue || proxyId == saverIndId) return pureName;

			return pureName + NoteAuthorOnBehalfOf + (proxiedName ?? UnknownNoteAuthorName);
		}

		/// <summary>
		/// Loads only the login and the linked individual's name fields of the account, without
		/// change tracking. The saver's name is formatted from them, and a missing account ends up
		/// as "Unknown".
		/// </summary>
		public static string GetNoteAuthorName(AttainDbContext db, int modifiedBy, int? proxyId)
		{
			var saver = db.Set<CORAccount>()
				.AsNoTracking()
				.Where(x => x.Id == modifiedBy)
				.Select(x => new {
					Login = x.Login,
					IndId = x.IndId,
					PreferredName = x.Ind != null ? x.Ind.PreferredName : null,
					FirstName = x.Ind != null ? x.Ind.FirstName : null,
					LastName = x.Ind != null ? x.Ind.LastName : null,
				})
				.FirstOrDefault();

			var saverName = saver == null
			 ? null
			 : FormatNotePersonName(
				saver.PreferredName,
				saver.FirstName,
				saver.LastName,
				saver.Login
			 );

			// Skips the proxied-name query when there is no proxy or the proxy is the saver's own
			// individual. The composed result is then just the saver's name.
			if (!proxyId.HasValue || proxyId == saver?.IndId)
				return ComposeNoteAuthorName(
					saverName, saver?.IndId, proxyId, null
				);

			var proxiedName = GetNoteProxiedName(db, proxyId.Value);

			return ComposeNoteAuthorName(
				saverName, saver?.IndId, proxyId, proxiedName
			);
		}

		// The name of the individual a note was saved on behalf of (proxyId is the individual's
		// id), formatted like the saver's name; null when there is no such individual.
		private static string? GetNoteProxiedName(AttainDbContext db, int proxyId)
		{
			var ind = db.Set<CORInd>()
				.AsNoTracking()
				.Where(x => x.Id == proxyId)
				.Select(x => new { x.PreferredName, x.FirstName, x.LastName })
				.FirstOrDefault();

			// Login is passed as null here, so an individual with no usable name yields null. That
			// null is later shown as UnknownNoteAuthorName.
			return ind == null ? null : FormatNotePersonName(ind.PreferredName, ind.FirstName, ind.LastName, null);
		}

		// Equip a notification history item with approval information. 
		public static void ProcessHistoryItemApproval(
			AttainDbContext db,
			CoreItemHistoryModel ciModel,
			ICollection<CORAchHistory> explicitApproveHistory,
			ICollection<DateTime> allApprovedHistory,
			ICollection<AchApprove> approvals,
			ICollection<ApproveTriggerModel> approveTriggers,
			object value,
			Func<int, string> getName
		)
		{
			// The lowercased field name is compared with Trigger, so a trigger matches only if it
			// is stored in lowercase. A field with no trigger, or a trigger with any other
			// parameter, leaves ciModel untouched.
			var field = ciModel.FieldName.ToLower();
			// If field is a trigger update item
			var approveTrigger = approveTriggers.FirstOrDefault(x => x.Trigger == field);
			if (approveTrigger != null)
			{
				// If there is no parameter just assign values
				if (approveTrigger.Parameter == null)
				{
					AssignHistoryItemApproveValues(ciModel, explicitApproveHistory, allApprovedHistory, approvals, getName);
				}
				// if we have trigger with special condition then we need to compare (now te only one which supported is status `closed`)
				else if (approveTrigger.Trigger == "statusid" && approveTrigger.Parameter == "closed")
				{
					var valueInt = 0;
					// Approval is applied only when the value parses as an int and names an
					// existing REFStatus whose Open flag is false. For example, value 7 is looked
					// up as status id 7.
					var staId = (value?.ToString() is string valueString && int.TryParse(valueString, out valueInt))
						? db.Set<REFStatus>().FirstOrDefault(x => x.Id == valueInt)
						: null;
					// If status is closed we can assign values to history item
					if (staId != null && !staId.Open)
					{
						AssignHistoryItemApproveValues(ciModel, explicitApproveHistory, allApprovedHistory, approvals, getName);
					}
				}
			}
		}

		/// <summary>
		/// Marks the item as requiring approval, then takes approval details from the first source
		/// that matches, in priority order. First, a Reverted approval of the same field at the
		/// previous version makes the change approved by its own author at its change time. Second,
		/// the earliest Undetermined approval at or after this version whose FieldValue equals
		/// NewValueId. Third, any approval for this exact version and field. Last, the earliest
		/// explicit approval history row after ChangedAt.
		/// </summary>
		public static void AssignHistoryItemApproveValues(
			CoreItemHistoryModel ciModel,
			ICollection<CORAchHistory> explicitApproveHistory,
			ICollection<DateTime> allApprovedHistory,
			ICollection<AchApprove> approvals,
			Func<int, string> getName
		)
		{
			ciModel.RequiresApproval = true;
			var ciModelChangedAt = ciModel.ChangedAt;
			// If Achievement was updated some time after
			var afterChanged = explicitApproveHistory
				.Where(x => x.ModifiedAt > ciModelChangedAt)
				.OrderBy(x => x.ModifiedAt)
				.FirstOrDefault();

			// get the next trigger
			var nextApproveAcceptWithVersion = approvals
				.FirstOrDefault(x =>
					x.AchHistoryVersion == ciModel.Version &&
					ciModel.FieldName.ToLower() == x.FieldName.ToLower()
				);

			// trigger withdraw of the old value first
			var oldVersionWithdraw = approvals
				.FirstOrDefault(x =>
					x.AchHistoryVersion == ciModel.Version - 1 &&
					ciModel.FieldName.ToLower() == x.FieldName.ToLower() &&
					x.ApproveStatus == ApproveStatus.Reverted
				);

			// Field names are compared case-insensitively. Candidates are ordered by the
			// approval's own Version rather than by AchHistoryVersion.
			var nextApproveWithNewValue = approvals
				.Where(x =>
					ciModel.FieldName.ToLower() == x.FieldName.ToLower() &&
					x.AchHistoryVersion >= ciModel.Version &&
					x.ApproveStatus == ApproveStatus.Undetermined
				)
				.OrderBy(x => x.Version).FirstOrDefault();


			if (oldVersionWithdraw != null)
			{
				ciModel.Approve = ApproveStatus.Approved;
				ciModel.ApprovedAt = ciModelChangedAt;
				ciModel.ApprovedBy = ciModel.ChangedBy;
				ciModel.NameApprovedBy = getName(ciModel.ChangedBy);
			}
			else if (nextApproveWithNewValue != null && nextApproveWithNewValue.FieldValue == ciModel.NewValueId)
			{
				ciModel.Approve = nextApproveWithNewValue.ApproveStatus;
				ciModel.ApprovedAt = nextApproveWithNewValue.ModifiedAt;
				ciModel.ApprovedBy = nextApproveWithNewValue.ModifiedBy;
				ciModel.NameApprovedBy = getName(nextApproveWithNewValue.ModifiedBy);
			}
			else if (nextApproveAcceptWithVersion != null)
			{
				ciModel.Approve = nextApproveAcceptWithVersion.ApproveStatus;
				// A pending approval sets only the status, so ApprovedAt, ApprovedBy and
				// NameApprovedBy keep their earlier values.
				if (nextApproveAcceptWithVersion.ApproveStatus != ApproveStatus.PendingApproval)
				{
					ciModel.ApprovedAt = nextApproveAcceptWithVersion.ModifiedAt;
					ciModel.ApprovedBy = nextApproveAcceptWithVersion.ModifiedBy;
					ciModel.NameApprovedBy = getName(nextApproveAcceptWithVersion.ModifiedBy);
				}
			}
			else if (afterChanged != null)
			{
				ciModel.Approve = afterChanged.Approve;
				ciModel.ApprovedAt = afterChanged.ModifiedAt;
				ciModel.ApprovedBy = afterChanged.ModifiedBy;
				ciModel.NameApprovedBy = getName(afterChanged.ModifiedBy);
			}

		}


		/// <summary>
		/// Produces one Owner change entry for a link history row, or null when a2i is null. Both
		/// dictionaries must contain the ids that are used, because their indexers throw on missing
		/// keys.
		/// </summary>
		public static IEnumerable<CoreItemHistoryModel> AchToIndExplicitHistoryToModelCollection(
			CORAchToIndHistory? a2i,
			CORAchToIndHistory? prevA2i,
			Dictionary<int, string> inds,
			Dictionary<int, string> modifiedByAccs)
		{
			if (a2i == null) return null;
			var result = new List<CoreItemHistoryModel>();

			// With a previous row, change types I, D and U set Created, Deleted and Transferred.
			// Without one, the row is treated as a creation.
			if (prevA2i != null)
			{
				var x = new CoreItemHistoryModel()
				{
					TableName = "CORAchToIndHistory",
					ChangedAt = a2i.ModifiedAt,
					ChangedBy = a2i.ModifiedBy,
					NameChangedBy = modifiedByAccs[a2i.ModifiedBy],
					FieldName = "Owner".Replace(" ", ""),
					FieldTitle = "Owner",
					NewValue = inds[a2i.IndId] ?? "",
					NewValueId = a2i.IndId.ToString(),
					Created = a2i.ChangeType == ChangeType.I,
					Deleted = a2i.ChangeType == ChangeType.D,
					Transferred = a2i.ChangeType == ChangeType.U,
					Category = "Linked Individuals",
					Hidden = a2i.Hidden
				};
				// OldValue is filled only when the previous row has the same Id, meaning it
				// belongs to the same link record.
				if (prevA2i.Id == a2i.Id) x.OldValue = inds[prevA2i.IndId] ?? "";
				result.Add(x);
			}
			else
			{
				result.Add(new CoreItemHistoryModel
				{
					TableName = "CORAchToIndHistory",
					ChangedAt = a2i.ModifiedAt,
					ChangedBy = a2i.ModifiedBy,
					NameChangedBy = modifiedByAccs[a2i.ModifiedBy],
					FieldName = "Owner".Replace(" ", ""),
					FieldTitle = "Owner",
					NewValue = inds[a2i.IndId] ?? "",
					NewValueId = a2i.IndId.ToString(),
					Created = true,
					Deleted = false,
					Transferred = false,
					Category = "Linked Individuals",
					Hidden = a2i.Hidden
				});

			}
			return result;
		}

		/// <summary>
		/// Reads each listed field from both versions by reflection and emits one entry per changed
		/// field. Without prevAch, every listed field is emitted as Created. Each name in fields
		/// must match a public property case-insensitively. FieldTitle may read a setting through
		/// db for each entry.
		/// </summary>
		public static IEnumerable<CoreItemHistoryModel> AchHistoryToModelCollection(AttainDbContext db, CORAchHistory ach, CORAchHistory prevAch, ICollection<StaItemModel> statuses, ICollection<TypItemModel> types, Func<int, string> getName, ICollection<string> fields)
		{
			if (ach == null) return null;
			var result = new List<CoreItemHistoryModel>();
			if (prevAch != null)
			{

				foreach (var field in fields)
				{
					var historyId = ach.HistoryId;
					var currentValue = GetPropValue(ach, field);
					var oldValue = GetPropValue(prevAch, field);
					// Boxed values are compared with Equals, so 3 against 3 produces no entry. A
					// change from 3 to null, or from null to 3, produces one.
					if ((oldValue != null && currentValue != null && !currentValue.Equals(oldValue))
						|| (oldValue != null && currentValue == null)
						|| (oldValue == null && currentValue != null))
					{
						result.Add(new CoreItemHistoryModel
						{
							HistoryId = historyId,
							Version = ach.Version,
							TableName = "CORAchHistory",
							ChangedBy = ach.ModifiedBy,
							ChangedAt = ach.ModifiedAt,
							NameChangedBy = getName(ach.ModifiedBy),
							FieldName = field,
							FieldTitle = E2M.FieldNameToTitle(db, field),
							NewValue = GetEntryValue(field, currentValue, statuses, types),
							NewValueId = currentValue?.ToString(),
							Created = false,
							Category = "Achievement",
							Hidden = ach.Hidden,
							Approve = ach.Approve,
						});
					}
				}
			}
			else
			{
				//first history entry
				foreach (var field in fields)
				{
					var historyId = ach.HistoryId;
					var currentValue = GetPropValue(ach, field);
					result.Add(new CoreItemHistoryModel
					{
						HistoryId = historyId,
						Version = ach.Version,
						TableName = "CORAchHistory",
						ChangedBy = ach.ModifiedBy,
						ChangedAt = ach.ModifiedAt,
						NameChangedBy = getName(ach.ModifiedBy),
						FieldName = field,
						FieldTitle = E2M.FieldNameToTitle(db, field),
						NewValue = GetEntryValue(field, currentValue, statuses, types),
						NewValueId = currentValue?.ToString(),
						Created = true,
						Category = "Achievement",
						Hidden = ach.Hidden,
						Approve = ach.Approve,
					});
				}
			}
			return result;
		}
		/// <summary>
		/// Turns a raw value into display text, and a null value becomes "". Date fields use
		/// MM/dd/yyyy in en-US, and status and type ids are looked up in the given lists. If a
		/// lookup misses or the value is not an int, the exception is caught and the value's
		/// ToString is returned instead.
		/// </summary>
		private static string GetEntryValue(string field, object value, ICollection<StaItemModel> statuses, ICollection<TypItemModel> types)
		{
			if (value == null) return "";
			try
			{
				if (field.Equals("StartDate", StringComparison.CurrentCultureIgnoreCase)
						|| field.Equals("EndDate", StringComparison.CurrentCultureIgnoreCase)
						|| field.Equals("NextDate", StringComparison.CurrentCultureIgnoreCase)
					)
				{
					DateTime date = Convert.ToDateTime(value);
					return date.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.GetCultureInfo("en-US"));
				}
				else if (field.Equals("StatusId", StringComparison.CurrentCultureIgnoreCase)
						|| field.Equals("StatusId", StringComparison.CurrentCultureIgnoreCase)
					)
				{
					return statuses.FirstOrDefault(x => x.Id == (int)value).Title;
				}
				else if (field.Equals("TypeId", StringComparison.CurrentCultureIgnoreCase)
						|| field.Equals("TypeId", StringComparison.CurrentCultureIgnoreCase)
					)
				{
					return types.FirstOrDefault(x => x.Id == (int)value).Title;
				}
				else
				{
					return value.ToString();
				}
			}
			catch
			{
				try
				{
					return value.ToString();
				}
				catch
				{
					return "";
				}
			}
		}



		// Get prop value with reflection
		private static object GetPropValue(object src, string propName)
		{
			// Finds a public instance property ignoring case. An unknown name leaves the property
			// null, so the GetValue call throws.
			return src.GetType().GetProperty(propName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance)!.GetValue(src, null);
		}

		/// <summary>
		/// The colour rules are applied in order. An inactive status uses the status colour, and an
		/// active individual whose linked account has a non-zero AccId and is inactive gets
		/// "orange". With no linked account, or any other case, the colour stays null, and
		/// ind.Status must be non-null.
		/// </summary>
		internal IndWithInfoModel IndToItemWithColor(IndItemModel ind)
		{
			string? color = null;
			if (!ind.Status.Active)
			{
				color = ind.Status.Color;
			}
			else if (ind.Status.Active && ind.LinkedAccount?.AccId != 0 && ind.LinkedAccount?.Active == false)
			{
				color = "orange";
			}
			return new IndWithInfoModel()
			{
				Id = ind.Id,
				Title = GetIndTitle(ind),
				Color = color,
				LastName = ind.LastName,
				Active = ind.Status.Active,
			};
		}
		internal string GetIndTitle(IndItemModel ind)
		{
			// PreferredName wins unless it is null or whitespace. Otherwise first and last names
			// are joined by one space without trimming, so a missing part leaves a stray space.
			return string.IsNullOrWhiteSpace(ind.PreferredName) ? ind.FirstName + " " + ind.LastName : ind.PreferredName;
		}

		/// <summary>
		/// A blank name is rejected. A non-blank name is accepted when there is no account context,
		/// when it maps to no known feature, or when the account has the mapped feature. For
		/// example, "Custom" passes, while "Matrix" needs LayoutXMatrix.
		/// </summary>
		public static bool ValidateLayout(string layoutName, IAccountContextService? acc)
		{
			if (!string.IsNullOrWhiteSpace(layoutName))
			{
				var feature = FeatureNameToType(layoutName);

				if (acc == null || feature == FeatureType.Unknown || acc.HasFeatureActually((int)feature))
				{
					return true;
				}
			}

			return false;
		}

		private static FeatureType FeatureNameToType(string layoutName)
		{
			// The match is case-sensitive, so "list" maps to Unknown and passes ValidateLayout
			// without a feature check.
			switch (layoutName)
			{
				case "Home": return FeatureType.LayoutHome;
				case "List": return FeatureType.LayoutList;
				case "Preview": return FeatureType.LayoutItem;
				case "Network": return FeatureType.LayoutNetwork;
				case "Nested": return FeatureType.LayoutNested;
				case "Rgraph": return FeatureType.LayoutGraphical;
				case "Matrix": return FeatureType.LayoutXMatrix;
				case "Search": return FeatureType.SearchEngineEnabled;
				default: return FeatureType.Unknown;
			}
		}
	}
}
