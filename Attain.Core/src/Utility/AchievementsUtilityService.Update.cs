/*
 * Applies an edited achievement model to its stored row and to the rows that hang off it, then
 * returns the model together with the changes detected against the stored state. It first checks
 * edit permission and the workspace, then validates the model against a priority cap. It copies
 * scalar fields with every date cut to UTC midnight, replaces deliverables, saves once and
 * refreshes approval data, and realigns link types when an item type is supplied. After that it
 * syncs hyperlinks, sticky notes and indicators, removing rows before creating or updating them.
 * It ends with notifications, pending agreements and suggestion regeneration, and all of these
 * steps share the same Db context.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using FirebaseAdmin.Messaging;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Core.Utility
{
	[Contract.Configuration.ServiceFilter]
	public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
	{
		/// <summary>
		/// Updates an achievement using the AchModel provided.
		/// </summary>
		public UpdateModel<AchModel> Update(AchModel ach)
		{
			//Security check
			var securitySettings = Utility.Security.GetSecuritySettings(ach.Id, "ach");

			// The permission check comes before any row is loaded or changed, so a caller without
			// edit rights leaves nothing modified.
			if (!securitySettings.CanEditAchievement)
				throw new AttainException("Missing permission to update this achievement.");

			//Load Dynamic Settings
			var workspace = ach.WorkspaceId > 0 ? Db.Set<CORWorkspace>().FirstOrDefault(w => w.Active && w.Id == ach.WorkspaceId) : null;
			// A WorkspaceId of zero or less skips the lookup, so workspace stays null and no
			// production check applies; only an active workspace flagged Production is rejected.
			if (workspace?.Production ?? false)
				throw new AttainException("Cannot create achievement in a production workspace, because it is read-only.");

			int? workspaceId = workspace?.Id;
			// A positive id that matches no active workspace fails here, which separates "not
			// found or inactive" from "no workspace requested".
			if (ach.WorkspaceId > 0 && workspaceId == null)
				throw new AttainException($"Workspace #{ach.WorkspaceId} not found.");

            // The cap only applies when the priority field is shown: with ShowPriorityField false,
            // priorityMax is null whatever PriorityFieldMaxValue holds.
            int? priorityMax =  Db.Set<REFSetting>().GetSetting<bool>(x => x.ShowPriorityField) == true 
				? Db.Set<REFSetting>().GetSetting<int?>(x => x.PriorityFieldMaxValue) 
				: null;

			//Parameter fixing and validation
			ach.Validate(priorityMax);

			//Data retrieval
			var corAch = Db.Set<CORAch>()
				.Include(a => a.Status)
				.Include(a => a.ItemType)
					.ThenInclude(t => t.Subject)
				.SingleOrDefault(a => a.Id == ach.Id)
				?? throw new AttainException($"Achievement {ach.Id} not found.");

			// This snapshot of the stored state is taken before any field is overwritten;
			// DetectChanges further down compares the incoming model against it.
			var oldAch = corAch.ToModel(Db);

			var lastAgreeChange = Db.Set<CORAchHistory>()
				.Where(x => x.Id == corAch.Id && x.AgreeCount == corAch.AgreeCount && x.Agree == true)
				.OrderBy(x => x.HistoryId)
				.FirstOrDefault();

			var acc = AccountContext.Current;
			// isSubordinate is true when the current individual is the child in at least one
			// individual-to-individual row; it goes with isAdmin (RoleId equal to 1) into
			// ProcessPendingAgreementFull.
			var isSubordinate = Db.Set<CORIndToInd>().Count(x => x.ChildId == acc.IndividualId) > 0;
			var isAdmin = acc.RoleId == 1;

			//Update model and invalidate agreement if something changed except title, deliverables and description
			bool resetAgree = false;

			// Agree is cleared on every update whatever changed; resetAgree below only decides
			// whether the end-date overdue notification is refreshed.
			corAch.Agree = false;
			corAch.Title = ach.Title?.Trim();
			corAch.StartDate = ach.StartDate;
			// Only year, month and day are kept and re-stamped as UTC midnight, so an incoming
			// value at 15:30 is stored as 00:00 UTC on the same calendar day.
			if (ach.StartDate != null)
				corAch.StartDate = new DateTime(ach.StartDate.Value.Year, ach.StartDate.Value.Month, ach.StartDate.Value.Day, 0, 0, 0, DateTimeKind.Utc);

			// A null end date counts as 9999-12-31, meaning no end. The four branches fire when
			// the end date crosses now in either direction, or when a past end date meets a status
			// flip from closed to active or from open to inactive. Example: stored null and
			// incoming yesterday gives the first branch. This must run before EndDate and Status
			// are overwritten below.
			if ((corAch.EndDate ?? new DateTime(9999, 12, 31)) >= DateTime.Now && (ach.EndDate ?? new DateTime(9999, 12, 31)) < DateTime.Now
				|| (corAch.EndDate ?? new DateTime(9999, 12, 31)) < DateTime.Now && (ach.EndDate ?? new DateTime(9999, 12, 31)) >= DateTime.Now
				|| (ach.EndDate ?? new DateTime(9999, 12, 31)) < DateTime.Now && !corAch.Status.Open && ach.Status?.Active == true
				|| (ach.EndDate ?? new DateTime(9999, 12, 31)) < DateTime.Now && corAch.Status.Open && ach.Status?.Active == false)
				resetAgree = true;
			
			corAch.EndDate = ach.EndDate;
			if (ach.EndDate != null)
				corAch.EndDate = new DateTime(ach.EndDate.Value.Year, ach.EndDate.Value.Month, ach.EndDate.Value.Day, 0, 0, 0, DateTimeKind.Utc);

			corAch.NextDate = ach.NextDate;
			if (ach.NextDate != null)
				corAch.NextDate = new DateTime(ach.NextDate.Value.Year, ach.NextDate.Value.Month, ach.NextDate.Value.Day, 0, 0, 0, DateTimeKind.Utc);
			
			// Status is only replaced when one is sent; its ItemType and Subject are loaded with
			// it.
			if (ach.Status != null)
				corAch.Status = Db.Set<REFStatus>()
					.Include(t => t.ItemType)
					.Include(t => t.Subject)
					.SingleOrDefault(s => s.Id == ach.Status.Id);
			
            bool typeChanged = false;
			REFType type = null;
			// typeChanged is set whenever an ItemType is supplied, even with the same id as
			// before, and it triggers the link-type realignment after the first save.
			if (ach.ItemType != null)
			{
				type = Db.Set<REFType>()
					.Include(t => t.Subject)
					.SingleOrDefault(t => t.Id == ach.ItemType.Id);

				corAch.ItemType = type;
				typeChanged = true;
			}

			corAch.Complete = ach.Complete.Value;
			corAch.Priority = ach.Priority;
			corAch.Level = ach.ForcedLevel;

			if (ach.Deliverables != null)
			{
				// A single deliverable with no targets and a blank description counts as "no
				// deliverables", so every stored deliverable is then marked for removal.
				if (ach.Deliverables.Count == 1 &&
				    ach.Deliverables[0].Targets.Count == 0 &&
				    string.IsNullOrWhiteSpace(ach.Deliverables[0].Description))
					ach.Deliverables.Clear();

				var deliverables = Db.Set<CORAchToAchDeliverable>()
					.Where(x => x.AchId == ach.Id);

				List<int> deliverablesToRemove = new();
				// Stored deliverables whose id is absent from the incoming list are marked for
				// removal; new incoming items with id 0 never match a stored one.
				foreach (var deliverable in deliverables)
					if (!ach.Deliverables.Any(x => x.Id == deliverable.DeliverableId))
						deliverablesToRemove.Add(deliverable.DeliverableId);

				//Ideal deletion order:
				//1. Deliverable store
				//2. Target store
				//3. Link stores
				List<int> targetsToRemove = new();
				// The targets of the removed deliverables are collected first, because the
				// deliverable-to-target link rows are the only way to find them and they are
				// deleted next.
				targetsToRemove.AddRange(Db.Set<AchDeliverableToAchTarget>()
					.Where(x => deliverablesToRemove.Contains(x.DeliverableId))
					.Select(x => x.TargetId).ToList());

				Db.Set<AchDeliverableToAchTarget>().RemoveMany(x => targetsToRemove.Contains(x.TargetId));
				Db.Set<AchTarget>().RemoveMany(x => targetsToRemove.Contains(x.Id));
				Db.Set<CORAchToAchDeliverable>().RemoveMany(x => deliverablesToRemove.Contains(x.DeliverableId));
				Db.Set<AchDeliverable>().RemoveMany(x => deliverablesToRemove.Contains(x.Id));

				int i = 0;
				foreach (var del in ach.Deliverables)
				{
					// Order is renumbered in list order, so three items get 0, 1 and 2. Items with
					// a positive id are updated and the others are created under corAch.
					del.Order = i++;
					if (del.Id > 0)
						Utility.Deliverables.UpdateDeliverableItem(del, Db);
					else
						Utility.Deliverables.CreateDeliverableItem(corAch, null, del, Db);
				}
            }

			//Set description from deliverables
			ach.Description = Utility.Deliverables.CreateDescriptionFromDeliverables(ach.Deliverables);

			// The description is always rebuilt from the deliverables, replacing whatever the
			// client sent.
			corAch.Description = ach.Description;

			// Changes are computed after the description is rebuilt, so a deliverable edit shows
			// up as a description change.
			var changes = oldAch.DetectChanges(ach);

			//Set parent organization
			if (ach.OrgId > 0)
			{
				var ach2org = Db.Set<CORAchToOrg>()
					.FirstOrDefault(x => x.AchId == corAch.Id);

				// The organization is only touched when it differs; its existence is checked
				// before the link row is inserted or repointed.
				if (ach2org?.OrgId != ach.OrgId)
				{
                    if (!Db.Set<COROrg>().Any(o => o.Id == ach.OrgId.Value))
                        throw new AttainException($"Organization #{ach.OrgId} not found.");
					if (ach2org == null)
						Db.Set<CORAchToOrg>().Add(new CORAchToOrg() { AchId = corAch.Id, OrgId = ach.OrgId.Value });
					else
					{
						ach2org.OrgId = ach.OrgId.Value;
						Db.Set<CORAchToOrg>().Update(ach2org);
                    }
				}
			}

			//Update title, description and deliverables
			Db.Set<CORAch>().Update(corAch);
			// This first save persists the row and the deliverable work before
			// SetAndSaveApprovalData reads corAch; the Agreement values copied below reflect its
			// result.
			Db.SaveChanges();
			SetAndSaveApprovalData(Db, corAch);

			if (ach.Agreement != null)
			{
				// Pending is the inverse of Agree, which is always false at this point unless
				// SetAndSaveApprovalData set it.
				ach.Agreement.Pending = !corAch.Agree;
				ach.Agreement.ChangesCount = corAch.PendingAgreeCount;
				ach.Agreement.Approve = corAch.Approve;
			}

			//Update link types
			if (typeChanged)
			{
				// Link types are fetched for the new type; each default is the one flagged
				// Default, or else the first in the list.
				var linkTypes = Utility.Links.GetLinkTypes(ach.ItemType.Id, 0, false);

				var indLinkTypes = linkTypes.Where(x => x.Subject2 == "ind").ToList();
				var indLinkTypeIds = indLinkTypes.Select(x => x.Id);

				var achLinkTypes = linkTypes.Where(x => x.Subject2 == "ach").ToList();
				var achLinkTypeIds = achLinkTypes.Select(x => x.Id);

				var indDefaultLinkType = indLinkTypes.FirstOrDefault(x => x.Default) ?? indLinkTypes.FirstOrDefault();
				var achDefaultLinkType = achLinkTypes.FirstOrDefault(x => x.Default) ?? achLinkTypes.FirstOrDefault();

				//Update inds
				foreach (var a2i in Db.Set<CORAchToInd>().Where(x => x.AchId == ach.Id))
				{
					// Individual links whose type is not valid for the new item type are moved to
					// the default, but only when a default exists.
					if (indDefaultLinkType != null && !indLinkTypeIds.Contains(a2i.LinkTypeId))
					{
                        Log.Warning($"Changing Link Type to {indDefaultLinkType.Id} in a2i.Id={a2i.Id}.");
                        a2i.LinkTypeId = indDefaultLinkType.Id;
						Db.Set<CORAchToInd>().Update(a2i);
					}
				}

				//Update achs
				foreach (var a2a in Db.Set<CORAchToAch>().Where(x => x.ParentId == ach.Id))
				{
					if (!achLinkTypeIds.Contains(a2a.LinkTypeId))
					{
                        Log.Warning($"Changing Link Type to {achDefaultLinkType.Id} in a2a.Id={a2a.Id}.");
                        a2a.LinkTypeId = achDefaultLinkType.Id;
						Db.Set<CORAchToAch>().Update(a2a);
					}
				}
			}

			//Create/update non-main-screen components
			//ID of the updated achievement to be returned
			ach.Id = corAch.Id;
			// Version is read after the saves, so the client receives the current value.
			ach.Version = corAch.Version;

			//Hyperlinks
			if (ach.Hyperlinks != null && AccountContext.Service.HasFeature((int)FeatureType.HyperlinksAddEnabled))
			{
				// Without the hyperlink feature, incoming hyperlinks are ignored entirely.
				foreach (var hyperlink in ach.Hyperlinks)
				{
					if (hyperlink.Id > 0)
						Utility.Attachments.UpdateHyperlinkItem(hyperlink);
					else
						Utility.Attachments.CreateHyperlinkItem(null, ach.Id, hyperlink);
				}
			}

			//Sticky notes
			var notes = Db.Set<CORAchToNote>()
				.Where(x => x.AchId == ach.Id)
				.Select(x => x.NoteId)
				.ToList();

			// A null StickyNotes keeps every stored note, while an empty list removes them all.
			// Example: stored {4, 7} and incoming {7} removes {4}.
			var notesToRemove = ach.StickyNotes == null ? new List<int>() : notes.Except(ach.StickyNotes.Select(x => x.Id)).ToList();

			//Ideal deletion order:
			//1. Note store
			//2. Link stores
			//3. Attachments
			Db.Set<CORAchToNote>().RemoveMany(x => notesToRemove.Contains(x.NoteId));
			// Link rows are removed before the notes themselves; these removals run even when the
			// sticky-notes feature is off.
			Db.Set<AchIndicatorToNote>().RemoveMany(x => notesToRemove.Contains(x.NoteId));
			Db.Set<CORNoteToAttachment>().RemoveMany(x => notesToRemove.Contains(x.NoteId));
			Db.Set<CORNote>().RemoveMany(x => notesToRemove.Contains(x.Id));

			if (ach.StickyNotes != null && AccountContext.Service.HasFeature((int)FeatureType.StickyNotesEnabled))
			{
				// Notes whose type InternalId is "nct" or "nml" are neither updated nor created
				// here.
				foreach (var n in ach.StickyNotes.Where(x => x.Type.InternalId != "nct" && x.Type.InternalId != "nml"))
				{
					if (n.Id > 0)
						Utility.Notes.UpdateNoteItem(n);
					else
					{
						// The created note's properties are copied back into the incoming model,
						// so the response carries the new note's values.
						var newNote = Utility.Notes.CreateNoteItem(corAch, ach.Id, n, n.IndicatorId);
						n.CopyProperties(newNote, true);
					}
				}
			}

			//Indicators
			var indicators = Db.Set<CORAchToAchIndicator>()
				.Where(x => x.AchId == ach.Id)
				.Select(x => x.IndicatorId)
				.ToList();

			// The null-versus-empty rule is the same as for notes: a null Indicators list removes
			// nothing.
			var indicatorsToRemove = ach.Indicators == null ? new List<int>() : indicators.Except(ach.Indicators.Select(x => x.Id)).ToList();

			// Notes attached to removed indicators are collected first and then removed from both
			// the indicator-note and the achievement-note link tables.
			var indicatorsNotesToRemove = Db.Set<AchIndicatorToNote>()
				.Where(x => indicatorsToRemove.Contains(x.IndicatorId))
				.Select(x => x.NoteId)
				.ToList();

			//Ideal deletion order:
			//1. Relationship store
			//2. Note store
			//3. Indicator store
			Db.Set<CORAchToAchIndicator>().RemoveMany(x => indicatorsToRemove.Contains(x.IndicatorId));
			Db.Set<AchIndicatorToNote>().RemoveMany(x => indicatorsNotesToRemove.Contains(x.NoteId));
			Db.Set<CORAchToNote>().RemoveMany(x => indicatorsNotesToRemove.Contains(x.NoteId));
			Db.Set<AchIndicator>().RemoveMany(x => indicatorsToRemove.Contains(x.Id));

			//Sticky notes which we removed due to indicators don't appear in the returned value
			ach.StickyNotes = ach.StickyNotes?.Where(x => !indicatorsNotesToRemove.Contains(x.Id)).ToList();
			// Saving here flushes the removals before indicators are created or updated.
			Db.SaveChanges();

			if (ach.Indicators != null && AccountContext.Service.HasFeature((int)FeatureType.IndicatorsEnabled))
			{
				foreach (var i in ach.Indicators)
				{
					if (i.Id > 0)
						Utility.Indicators.UpdateIndicatorItem(i);
					else
						Utility.Indicators.CreateIndicatorItem(null, ach.Id, i);
				}

				// The indicator overdue notification is refreshed only inside the feature branch.
				Utility.Notifications.UpdateAchIndicatorsOverdueNotificationByAchievement(ach.Id);
			}

			// The end-date overdue notification is refreshed only when the end-date test above
			// fired.
			if (resetAgree)
				Utility.Notifications.UpdateAchEndDatesOverdueNotificationByAchievement(ach.Id);

			//Pending Agreements
			var subordinates = Db.Set<CORIndToIndInheritance>()
				.Where(x => x.Ind1Id == acc.IndividualId && x.Direction == Attain.Contract.Enums.Direction.Above)
				.Select(x => x.Ind2Id).ToList();

			// subordinates lists the individuals linked from the current one with Direction Above.
			ProcessPendingAgreementFull(ach, subordinates, acc.IndividualId, isSubordinate, isAdmin);

			// SuggestionCount is zeroed before the suggestions are regenerated for the saved
			// achievement.
			ach.SuggestionCount = 0;
			GenerateSuggestionsForAch(corAch.Id, false);

			bool isNewSecurity = Db.Set<REFSetting>().GetSetting<bool>(x => x.NewSecurity);
			// The NewSecurity setting selects how notifications are filled into the returned
			// model.
			UpdateNotificationsInAchModel(ach, corAch.Id, acc, isNewSecurity);

			try
			{
				// An empty or null deliverable list is replaced by a default item in the response
				// only, after all saves; a failure here is logged rather than thrown.
				if (ach.Deliverables == null || ach.Deliverables?.Count == 0)
					ach.Deliverables = new List<DeliverableItemModel>
					{
						Utility.Deliverables.GetDefault(true)
					};
			}
			catch (Exception)
			{
				Log.Error("Error while creating empty deliverable in Ach Update");
			}

			return new UpdateModel<AchModel>
			{
				Item = ach,
				Changes = changes
			};
		}
	}
}
