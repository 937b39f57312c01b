/*
 * Builds a day-grouped activity feed for one achievement by reading several history tables and
 * turning each row into a CoreItemActivityItemModel. Achievement history comes first:
 * ConvertAchHistoryToActivity is called three times on the same loaded rows, appending agreement,
 * confirmation and review entries to the shared result list, and what it returns is then excluded
 * from a generic created/updated pass. Notes, indicators, hyperlinks, file attachments,
 * achievement links in both directions and individual links then add their own entries. Finally
 * duplicates are collapsed per day, and the list is sorted newest first and grouped by calendar
 * date.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract.Utility;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract;
using Microsoft.Extensions.DependencyInjection;

using Attain.Storage.Entities;
using Attain.Storage.Contract;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Attain.Contract;
using System.Linq.Expressions;

namespace Attain.Core.Utility
{
	public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
	{
		public List<CoreItemActivityModel> GetActivity(int achId)
		{
			// Every section appends to this one flat list; it becomes per-day
			// CoreItemActivityModel groups only at the return.
			var result = new List<CoreItemActivityItemModel>();

			// Loaded once and shared by the three ConvertAchHistoryToActivity calls; hidden rows
			// never reach the feed.
			var achHistories = Db.Set<CORAchHistory>().Where(h => h.Hidden == false && h.Id == achId).ToList();

			// The filter keeps, for each AgreeCount above zero, only the earliest row that reached
			// it, so each agreement appears once. Rows with AgreeCount 0, 1, 1, 2 yield the first
			// row with 1 and the row with 2.
			var createAchAndMinorUpdate = ConvertAchHistoryToActivity(result, achHistories, null, hist => ActivityAction.Updated, list => list.Where(x => x.AgreeCount > 0).GroupBy(x => x.AgreeCount).Select(g => g.OrderBy(e => e.ModifiedAt).Take(1)).SelectMany(x => x), false);

			// Rows whose Confirm differs from the previous row become Confirmed when now true,
			// otherwise RequiresConfirmation; a null Confirm counts as false.
			var confirmation = ConvertAchHistoryToActivity(result, achHistories, (prev, hist) => prev.Confirm.GetValueOrDefault() != hist.Confirm.GetValueOrDefault(), hist => (hist.Confirm == true) ? ActivityAction.Confirmed : ActivityAction.RequiresConfirmation, null, false);
			// A change to Review, ReviewStatusId or InReview is a review event, kept once per
			// ModifiedAt timestamp. The last argument is the negation of an account feature check.
			var review = ConvertAchHistoryToActivity(result, achHistories, (prev, hist) => prev.Review != hist.Review || prev.ReviewStatusId != hist.ReviewStatusId || prev.InReview.GetValueOrDefault() != hist.InReview.GetValueOrDefault(), hist => ActivityAction.Reviewed, list => list.GroupBy(x => x.ModifiedAt).Select(g => g.OrderBy(e => e.ModifiedAt).Take(1)).SelectMany(x => x), !AccountContext.Service.HasFeature(21));

			// HistoryId values returned by the three passes; rows listed here are skipped by the
			// loop below so they are not reported twice.
			var excluded = createAchAndMinorUpdate.Union(confirmation).Union(review);
			foreach (var achhist in Db.Set<CORAchHistory>().Where(a => a.Hidden == false && a.Id == achId && !excluded.Contains(a.HistoryId)).ToList())
			{
				result.Add(new CoreItemActivityItemModel { Subject = ActivitySubject.Achievement, Action = achhist.ChangeType == ChangeType.I ? ActivityAction.Created : ActivityAction.Updated, PrimaryData = Db.GetIndNameByAccId(achhist.ModifiedBy), ModifiedAt = achhist.ModifiedAt });
			}

			var notesIds = Db.Set<CORAchToNote>().Where(x => x.AchId == achId && x.Note.Type.InternalRef != "nct" && x.Note.Type.InternalRef != "nml").Select(x => x.NoteId).ToList();
			foreach (var notehist in Db.Set<CORNoteHistory>().Where(x => notesIds.Contains(x.Id)).ToList())
			{
				result.Add(new CoreItemActivityItemModel { Subject = ActivitySubject.Note, Action = notehist.ChangeType == ChangeType.I ? ActivityAction.Created : notehist.ChangeType == ChangeType.U ? ActivityAction.Updated : ActivityAction.Removed, PrimaryData = notehist.Description, SecondaryData = Db.GetIndNameByAccId(notehist.ModifiedBy), ModifiedAt = notehist.ModifiedAt });
			}

			var indicatorsIds = Db.Set<CORAchToAchIndicator>().Where(x => x.AchId == achId).Select(x => x.IndicatorId).ToList();
			foreach (var indhist in Db.Set<AchIndicatorHistory>().Where(x => indicatorsIds.Contains(x.Id)).ToList())
			{
				// The due date is always formatted with the en-US culture, so month abbreviations
				// do not follow the server culture.
				result.Add(new CoreItemActivityItemModel { Subject = ActivitySubject.Indicator, Action = indhist.ChangeType == ChangeType.I ? ActivityAction.Created : indhist.ChangeType == ChangeType.U ? ActivityAction.Updated : ActivityAction.Removed, PrimaryData = $"{indhist.DueDate.ToString("MMM dd, yyyy", CultureInfo.GetCultureInfo("en-US"))}, {indhist.Title}", SecondaryData = Db.GetIndNameByAccId(indhist.ModifiedBy), ModifiedAt = indhist.ModifiedAt });
			}

			// Hyperlinks and file attachments share the same link and history tables and are told
			// apart only by Attachment.TypeRef.
			var hyperlinksIds = Db.Set<CORAchToAttachment>().Where(x => x.AchId == achId && x.Attachment.TypeRef == AttachmentType.Uri).Select(x => x.AttachmentId).ToList();
			foreach (var attachmentHistory in Db.Set<CORAttachmentHistory>().Where(x => hyperlinksIds.Contains(x.Id)).ToList())
			{
				result.Add(new CoreItemActivityItemModel { Subject = ActivitySubject.Hyperlink, Action = attachmentHistory.ChangeType == ChangeType.I ? ActivityAction.Created : attachmentHistory.ChangeType == ChangeType.U ? ActivityAction.Updated : ActivityAction.Removed, PrimaryData = attachmentHistory.Title, SecondaryData = Db.GetIndNameByAccId(attachmentHistory.ModifiedBy), ModifiedAt = attachmentHistory.ModifiedAt });
			}

			var attachmentsIds = Db.Set<CORAchToAttachment>().Where(x => x.AchId == achId && x.Attachment.TypeRef == AttachmentType.File).Select(x => x.AttachmentId).ToList();
			foreach (var attachmentHistory in Db.Set<CORAttachmentHistory>().Where(x => attachmentsIds.Contains(x.Id)).ToList())
			{
				result.Add(new CoreItemActivityItemModel { Subject = ActivitySubject.Attachment, Action = attachmentHistory.ChangeType == ChangeType.I ? ActivityAction.Created : attachmentHistory.ChangeType == ChangeType.U ? ActivityAction.Updated : ActivityAction.Removed, PrimaryData = attachmentHistory.Title, SecondaryData = Db.GetIndNameByAccId(attachmentHistory.ModifiedBy), ModifiedAt = attachmentHistory.ModifiedAt });
			}

			// Inner joins drop any link history row whose linked achievement or link type no
			// longer exists.
			foreach (var a2a in Db.Set<CORAchToAchHistory>().Where(x => x.ChildId == achId)
				.Join(Db.Set<CORAch>(), a2a => a2a.ParentId, linkedAch => linkedAch.Id, (a2a, linkedAch) => new { a2a, linkedAch })
				.Join(Db.Set<REFLinkType>(), g => g.a2a.LinkTypeId, linkType => linkType.Id, (g, linkType) => new { g.a2a, g.linkedAch, linkType }).ToList())
			{
				result.Add(new CoreItemActivityItemModel { Subject = ActivitySubject.Achievement, Action = a2a.a2a.ChangeType == ChangeType.I ? ActivityAction.Linked : a2a.a2a.ChangeType == ChangeType.U ? ActivityAction.Updated : ActivityAction.Unlinked, PrimaryData = $"{a2a.linkedAch.Title}, {a2a.linkType.Title}", SecondaryData = Db.GetIndNameByAccId(a2a.a2a.ModifiedBy), ModifiedAt = a2a.a2a.ModifiedAt });
			}

			foreach (var a2a in Db.Set<CORAchToAchHistory>().Where(x => x.ParentId == achId)
				.Join(Db.Set<CORAch>(), a2a => a2a.ChildId, linkedAch => linkedAch.Id, (a2a, linkedAch) => new { a2a, linkedAch })
				.Join(Db.Set<REFLinkType>(), g => g.a2a.LinkTypeId, linkType => linkType.Id, (g, linkType) => new { g.a2a, g.linkedAch, linkType }).ToList())
			{
				// When this achievement is the parent, the link type's Title2 is shown instead of
				// Title, giving the label for the other direction.
				result.Add(new CoreItemActivityItemModel { Subject = ActivitySubject.Achievement, Action = a2a.a2a.ChangeType == ChangeType.I ? ActivityAction.Linked : a2a.a2a.ChangeType == ChangeType.U ? ActivityAction.Updated : ActivityAction.Unlinked, PrimaryData = $"{a2a.linkedAch.Title}, {a2a.linkType.Title2}", SecondaryData = Db.GetIndNameByAccId(a2a.a2a.ModifiedBy), ModifiedAt = a2a.a2a.ModifiedAt });
			}

			foreach (var a2i in Db.Set<CORAchToIndHistory>().Where(x => x.AchId == achId)
				.Join(Db.Set<CORInd>(), a2i => a2i.IndId, linkedInd => linkedInd.Id, (a2i, linkedInd) => new { a2i, linkedInd })
				.Join(Db.Set<REFLinkType>(), g => g.a2i.LinkTypeId, linkType => linkType.Id, (g, linkType) => new { g.a2i, g.linkedInd, linkType }).ToList())
			{
				result.Add(new CoreItemActivityItemModel { Subject = ActivitySubject.Individual, Action = a2i.a2i.ChangeType == ChangeType.I ? ActivityAction.Linked : a2i.a2i.ChangeType == ChangeType.U ? ActivityAction.Updated : ActivityAction.Unlinked, PrimaryData = $"{a2i.linkedInd.GetIndTitle()}, {a2i.linkType.Title2}", SecondaryData = Db.GetIndNameByAccId(a2i.a2i.ModifiedBy), ModifiedAt = a2i.a2i.ModifiedAt });
			}

			// DistinctBy keeps the first matching entry in insertion order and compares only the
			// date part of ModifiedAt, so identical events on the same day collapse to one.
			// Because sorting happens before grouping, days come out newest first and items within
			// a day are newest first.
			return result
				.DistinctBy(x => new { x.Subject, x.Action, x.PrimaryData, x.SecondaryData, x.ModifiedAt.Date })
				.OrderByDescending(x => x.ModifiedAt)
				.GroupBy(x => x.ModifiedAt.Date)
				.Select(x => new CoreItemActivityModel { Date = x.Key, Items = x.ToList() })
				.ToList();
		}
	}
}
