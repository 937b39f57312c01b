/*
 * Creates one achievement from an incoming model and returns that same model filled in with saved
 * values. Permission, owner and workspace checks run before anything is added to the context, so a
 * rejected request leaves nothing pending. The entity and all its links, attachments, notes,
 * deliverables and indicators are queued and written by a single SaveChangesAsync. Notifications,
 * approval data, inheritance rows and suggestions come after that save because they need the
 * generated id. Timings for each step are gathered in one string and logged at the end.
 */
namespace Attain.Core.Utility;

using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using NCrontab;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService {
	/// <summary>
	/// The three flags turn off the post-save notification, suggestion and inheritance steps. The
	/// result is the caller's own item, changed in place: Id, Version, Status, ItemType, Complete,
	/// OrgId, IndLinks and PrimaryInds are overwritten.
	/// </summary>
	public async Task<AchModel> CreateAsync(AchModel item, bool generateNotifications = true, bool generateSuggestions = true, bool recalcInheritance = true) {
		Log.Info($"Requested to create achievement Title={item?.Title}.");
		var perfTimer = new System.Diagnostics.Stopwatch();
		perfTimer.Start();

		var db = Db;
		var stepTimer = new System.Diagnostics.Stopwatch();
		stepTimer.Start();
		// Each step appends "name: ms" here and restarts stepTimer, so every figure is that step's
		// own duration rather than a running total.
		var perfLog = "";

		var usr = AccountContext.Current;

		var canCreate = CanCreate();
		perfLog += $"CreateAchievement[CanCreate]: {stepTimer.ElapsedMilliseconds} ms; ";
		stepTimer.Restart();
		// This check comes before validation and before any entity is added, so a refusal writes
		// nothing.
		if (!canCreate) {
			Log.Error($"Individual {usr.IndividualId} is trying to create an achievement while his manager doesn't have any.");
			throw new AttainException($"Your manager is required to add their achievements before you can.");
		}

		//validate entries - duplicates
		item.Validate();
		// The loop check runs only when links are present and the feature is enabled; the same
		// condition later decides whether ach-to-ach rows are created.
		if (item.AchLinks != null && AccountContext.Service.HasFeature((int)FeatureType.LinkedAchievementsEnabled)) {
			await Utility.Links.RelationLoopExistsAsync(0, 0, "ach", item.AchLinks, null);
		}

		//start collecting additional required items
		var individual = usr.IndividualId;

		//fetch REFSetting (named "ApproveTriggers")
		var secSetting = db.Set<REFSetting>().GetSetting<string>(x => x.ApproveTriggers);

		//find workspace
		CORWorkspace? createWs = null;
		// A WorkspaceId of zero or less means no workspace, and OriginId is then dropped. Only an
		// active workspace matches, and production workspaces are refused.
		if (item.WorkspaceId > 0) {
			createWs = db.Set<CORWorkspace>().FirstOrDefault(w => w.Active && w.Id == item.WorkspaceId);
			if (createWs?.Production == true)
				throw new AttainException("Cannot create achievement in a production workspace, because it is read-only.");
		}
		int? createWsId = createWs?.Id;
		// This catches a positive WorkspaceId that matched no active workspace.
		if (item.WorkspaceId > 0 && createWsId == null)
			throw new AttainException($"Workspace #{item.WorkspaceId} not found.");

		//find status OPEN
		var statusOpen = db.Set<REFStatus>().AsNoTracking().Include(s => s.ItemType).Include(s => s.Subject).SingleOrDefault(s => s.Open && s.Id == item.Status.Id)
			//default if not found
			?? db.Set<REFStatus>().AsNoTracking().Include(s => s.ItemType).Include(s => s.Subject).FirstOrDefault(s => s.Active && s.Open);

		//find type user selected
		var type = db.Set<REFType>().AsNoTracking().Include(t => t.Subject).SingleOrDefault(t => t.Id == item.ItemType.Id)
			//default if not found
			?? db.Set<REFType>().AsNoTracking().Include(t => t.Subject).FirstOrDefault(t => t.Active);

		// The multi-owner feature decides whether caller-supplied individual links are kept as
		// given and whether they are written at all (see the ind-to-ach loop).
		bool multiOwner = AccountContext.Service.HasFeature((int)FeatureType.LinkedIndividualAddEnabled);

		int defaultLinkTypeId = GetDefaultIndLinkType(type.Id);

		//auto add creator as owner
		int autoIndId = usr?.IndividualId ?? 0;
		// A default link type id of zero or less disables auto-adding the creator as owner.
		bool mustAutoAddOwner = defaultLinkTypeId > 0;
		// The creator is added unless multi-owner is on and the caller sent links. With
		// multi-owner off, supplied links do not stop the creator being added; for example, links
		// to individuals 7 and 9 from creator 5 end up as 7, 9 and 5.
		if (mustAutoAddOwner && !(item.IndLinks?.Count > 0 && multiOwner) && autoIndId > 0) {
			item.IndLinks ??= new List<IndItemLinkedToAchModel>();

			bool alreadyHasThisInd = item.IndLinks.FirstOrDefault(x => x.Id == autoIndId) != null;
			if (!alreadyHasThisInd) {
				var autoInd = db.Set<CORInd>().Include(i => i.Status).Include(i => i.ItemType).ThenInclude(t => t.Subject).FirstOrDefault(x => x.Id == autoIndId);
				// If the individual row is not found, a bare model still carries the id and
				// default link type.
				var autoIndModel = autoInd != null ? new IndItemLinkedToAchModel(autoInd.ToItemModel(true)) : new IndItemLinkedToAchModel();

				autoIndModel.Id = autoIndId;
				autoIndModel.LinkTypeId = defaultLinkTypeId;
				autoIndModel.LinkType = E2M.GetAch2IndLinkTypeName(defaultLinkTypeId);
				item.IndLinks.Add(autoIndModel);
			}
		}

		perfLog += $"CreateAchievement[AutoLinkOwner]: {stepTimer.ElapsedMilliseconds} ms; ";
		stepTimer.Restart();

		// This runs after the auto-add, so a request with no links passes whenever the creator was
		// just added as owner.
		if (IsRequiredOwnerMissing(item.IndLinks, autoIndId)) {
			Log.Warning($"Individual {usr?.IndividualId} tried to create achievement '{item.Title}' without an owner.");
			throw new AttainException("An achievement must have at least one owner. Link an individual as an owner and save again.");
		}

		//end collection

		//start creating CORAch
		var corAch = new CORAch() {
			Title = item.Title?.Trim(),
			StartDate = item.StartDate,
			EndDate = item.EndDate,
			NextDate = item.NextDate,
			StatusId = statusOpen.Id,
			TypeId = type.Id,
			Complete = item.Complete ?? 0,
			WorkspaceId = createWsId,
			OriginId = createWsId.HasValue ? item.OriginId : null,
			Level = item.ForcedLevel,
			Priority = item.Priority,
		};

		// The entity is tracked from here on, so the date normalization below is still saved.
		db.Set<CORAch>().Add(corAch);

		//drop time from date-only properties - we are storing only DATE in SQL, but just to be sure, let's make sure the time is ACTUALLY all zeroes and what the date picker returns is at least UTC
		if (item.StartDate != null)
			corAch.StartDate = new DateTime(item.StartDate.Value.Year, item.StartDate.Value.Month, item.StartDate.Value.Day, 0, 0, 0, DateTimeKind.Utc);
		if (item.EndDate != null)
			corAch.EndDate = new DateTime(item.EndDate.Value.Year, item.EndDate.Value.Month, item.EndDate.Value.Day, 0, 0, 0, DateTimeKind.Utc);
		if (item.NextDate != null)
			corAch.NextDate = new DateTime(item.NextDate.Value.Year, item.NextDate.Value.Month, item.NextDate.Value.Day, 0, 0, 0, DateTimeKind.Utc);

		// The resolved status and type replace the requested ones, so the caller sees the fallback
		// values when the requested ids were not open or did not exist.
		item.Status = statusOpen.ToItemModelLight();
		item.ItemType = type.ToItemModelLight(db);
		item.Complete = corAch.Complete;

		perfLog += $"CreateAchievement[CORAch]: {stepTimer.ElapsedMilliseconds} ms; ";
		stepTimer.Restart();

		//set organization
		var orgId = item.OrgId > 0 ? item.OrgId.Value : 1;//1 is for bot and super admin
		// With no OrgId, organization 1 is used; it must still exist, or creation stops before
		// saving.
		if (!db.Set<COROrg>().Any(o => o.Id == orgId))
			throw new AttainException($"Organization #{orgId} not found.");

		db.Set<CORAchToOrg>().Add(new CORAchToOrg() { Ach = corAch, OrgId = orgId });
		item.OrgId = orgId;

		//start creating links

		var corAchsTempForInheritance = new List<CORAchToAch>();

		//ach-to-ach
		if (item.AchLinks != null && AccountContext.Service.HasFeature((int)FeatureType.LinkedAchievementsEnabled)) {
			foreach (var achLinkedModel in item.AchLinks) {
				// "child" means the linked achievement becomes a child of the new one. Any other
				// LinkSide makes the new achievement the child. Both kinds of row are kept for the
				// inheritance step.
				if (achLinkedModel.LinkSide == "child") {
					var corAchToAch = new CORAchToAch() { ChildId = achLinkedModel.Id, Parent = corAch, LinkTypeId = achLinkedModel.LinkTypeId };//I am ur father
					db.Set<CORAchToAch>().Add(corAchToAch);
					corAchsTempForInheritance.Add(corAchToAch);
				} else {
					var corAchToAch = new CORAchToAch() { Child = corAch, ParentId = achLinkedModel.Id, LinkTypeId = achLinkedModel.LinkTypeId };//I am ur son
					db.Set<CORAchToAch>().Add(corAchToAch);
					corAchsTempForInheritance.Add(corAchToAch);
				}
			}
		}

		perfLog += $"CreateAchievement[AchToAch]: {stepTimer.ElapsedMilliseconds} ms; ";
		stepTimer.Restart();

		//ind-to-ach
		var ind2AchForInheritance = new List<Tuple<int, int>>();
		// Individual links are written only when multi-owner is on or a default owner link type
		// exists; otherwise item.IndLinks is left unsaved.
		if (item.IndLinks != null && (multiOwner || mustAutoAddOwner)) {
			foreach (var indLinkedModel in item.IndLinks) {
				//look up primary role
				int roleId = E2M.LinkTypeIdToRoleId(indLinkedModel.LinkTypeId);
				// The permission row is matched on either RoleId or InheritanceRoleId for this
				// item type. If no row matches, level id 4 is used and both masks become None.
				var roleTypePerm = db.Set<SECRoleToItemTypeToPermissionLevel>().FirstOrDefault(x => (x.RoleId == roleId || x.InheritanceRoleId == roleId) && x.ItemType.Id == item.ItemType.Id);
				int permissionLevelId = roleTypePerm?.PermissionLevelId ?? 4;
				PermissionLevel permissionLevelMask = roleTypePerm?.PermissionLevel?.Mask ?? PermissionLevel.None;
				Permission permissionMask = roleTypePerm?.PermissionMask ?? Permission.None;

				var corAchToInd = new CORAchToInd {
					Ach = corAch,
					IndId = indLinkedModel.Id,
					RoleId = roleId,
					LinkTypeId = indLinkedModel.LinkTypeId,
					PermissionLevelId = permissionLevelId,
					PermissionLevelMask = permissionLevelMask,
					PermissionMask = permissionMask,
				};
				// Effort bounds are copied only when the link model says it has effort; otherwise
				// the entity keeps its defaults.
				if (indLinkedModel.HasEffort) {
					corAchToInd.MinEffort = indLinkedModel.MinEffort;
					corAchToInd.MaxEffort = indLinkedModel.MaxEffort;
				}

				db.Set<CORAchToInd>().Add(corAchToInd);
				ind2AchForInheritance.Add(Tuple.Create(indLinkedModel.Id, corAchToInd.LinkTypeId));
			}
		}

		perfLog += $"CreateAchievement[IndToInd]: {stepTimer.ElapsedMilliseconds} ms; ";
		stepTimer.Restart();

		//ach-to-attchmnt
		if (item.Hyperlinks != null) {
			foreach (var attch in item.Hyperlinks) {
				Utility.Attachments.AddHyperlinkItem(corAch, attch);
			}
		}

		//ach-to-notes
		if (item.StickyNotes != null) {
			foreach (var note in item.StickyNotes) {
				Utility.Notes.AddNoteItem(corAch, note);
			}
		}

		//ach-to-deliverable
		if (item.Deliverables?.Count == 1 && item.Deliverables[0].Targets.Count == 0 && string.IsNullOrWhiteSpace(item.Deliverables[0].Description)) {
			// A single deliverable with no targets and a blank description counts as the form's
			// placeholder and is removed, so no empty deliverable row is created.
			item.Deliverables.Clear(); //remove the default empty deliverable
		}
		if (item.Deliverables != null) {
			// Incoming Order values are replaced by list position, so three deliverables get 0, 1
			// and 2.
			int order = 0;
			foreach (var deliverable in item.Deliverables) {
				deliverable.Order = order;
				Utility.Deliverables.CreateDeliverableItem(corAch, null, deliverable, db);
				order++;
			}
		}
		// The description is built from the deliverables after the placeholder is removed.
		corAch.Description = Utility.Deliverables.CreateDescriptionFromDeliverables(item.Deliverables);

		//ach-to-kpi
		bool isOverdueIndicator = false;
		// The flag becomes true when at least one indicator is added.
		if (item.Indicators != null) {
			foreach (var indicator in item.Indicators) {
				Utility.Indicators.AddIndicatorItem(corAch, indicator);
				isOverdueIndicator = true;
			}
		}

		perfLog += $"CreateAchievement[AchToAllOther]: {stepTimer.ElapsedMilliseconds} ms; ";
		stepTimer.Restart();

		//save to database
		await db.SaveChangesAsync();

		// This runs after the save because the notification updates are keyed by the new
		// corAch.Id.
		if (generateNotifications) {
			//update notifications
			if (isOverdueIndicator)
				Utility.Notifications.UpdateAchIndicatorsOverdueNotificationByAchievement(corAch.Id, corAch.EndDate == null); //if no end date and there are indicators, let's send notifications as achievement reaches 100%

			if (corAch.EndDate != null)//if end date is set
				Utility.Notifications.UpdateAchEndDatesOverdueNotificationByAchievement(corAch.Id, true);
		}

		// The same routine recalculates Agree, Approve and PendingAgreeCount in the batch
		// validation, so a new achievement starts with consistent approval data.
		SetAndSaveApprovalData(db, corAch);

		//return updated data in model
		item.Id = corAch.Id;
		// Version is read only after the save and the approval update, so the caller gets the
		// stored value.
		item.Version = corAch.Version;
		item.Status = statusOpen.ToItemModel();

		var corIndInfos = db.Set<CORAchToInd>().Include(x => x.Role).Include(x => x.Ind).ThenInclude(x => x.Status).ThenInclude(x => x.Subject)
				.Where(x => x.AchId == corAch.Id && x.Role.Primary == true).ToList();
		// Links whose individual did not load are skipped, so the list holds only primary-role
		// individuals that exist.
		item.PrimaryInds = corIndInfos.Where(x => x.Ind is not null).Select(x => x.Ind.ToItemWithColor()).ToList();

		perfLog += $"CreateAchievement[SavedAch]: {stepTimer.ElapsedMilliseconds} ms; ";
		stepTimer.Restart();

		if (generateNotifications) {
			perfLog += $"CreateAchievement[UpdatePendingApprovalNotificationsByAchievement]: {stepTimer.ElapsedMilliseconds} ms; ";
			stepTimer.Restart();
		}

		if (recalcInheritance) {
			//now that the achievement exists, let's generate inheritance rules for it
			//generate inheritance rules for itself
			db.Set<CORAchToAchInheritance>().Add(new CORAchToAchInheritance { Ach1Id = corAch.Id, Ach2Id = corAch.Id, Direction = Direction.Self, Degree = 0, Path = $"-{corAch.Id}-" });
			await db.SaveChangesAsync(); //we need the new inheritance rules saved, because when recalcing inheritance below, it tries to get them from DB


			//generate inheritance for linked aches
			var newGuid = Guid.NewGuid().ToString("D");
			// Rows in which the new achievement is the parent are excluded here, so parentIds
			// holds only links where it is the child. For example, links "child 12" and "parent
			// 30" give parents [30] and children [12].
			int[] parentIds = corAchsTempForInheritance.Where(x => x.ParentId != corAch.Id).Select(x => x.ParentId).ToArray();
			var children = corAchsTempForInheritance.Where(x => x.ChildId != corAch.Id);
			int[] childIds = children.Select(x => x.ChildId).ToArray();
			// Each call links one pair under the shared guid, parents above the new achievement
			// first and then its children, one pair at a time.
			foreach (int parentId in parentIds) {
				await Utility.Security.LinkAchToAchInheritanceUpdateAsync(parentId, corAch.Id, newGuid);
			}
			parentIds = null; //free some mem for GC
			foreach (int childId in childIds) {
				await Utility.Security.LinkAchToAchInheritanceUpdateAsync(corAch.Id, childId, newGuid);
			}
			childIds = null; //free some mem for GC

			perfLog += $"CreateAchievement[Security-7.5]: {stepTimer.ElapsedMilliseconds} ms; ";
			stepTimer.Restart();
			newGuid = null;
			children = null;
		}

		//generate suggestions - at the end, the items are already saved in db and are included in query
		if (generateSuggestions) {
			// Suggestions are generated last, so the saved deliverables, links and inheritance
			// rows are already in the database.
			GenerateSuggestionsForAch(corAch.Id, false);
			perfLog += $"CreateAchievement[GenerateSuggestionsForAch]: {stepTimer.ElapsedMilliseconds} ms; ";
			stepTimer.Restart();
		}

		perfLog += $"CreateAchievement[ProcessDeliverableQuality]: {stepTimer.ElapsedMilliseconds} ms; ";
		stepTimer.Restart();

		stepTimer.Stop();
		Log.Info(perfLog);

		perfTimer.Stop();
		// The total elapsed time for the whole create is traced separately from the per-step
		// string logged above.
		Log.TraceApi(GetType().Name, Utils.GetMethodName(), perfTimer.Elapsed);
		return item;
	}
}
