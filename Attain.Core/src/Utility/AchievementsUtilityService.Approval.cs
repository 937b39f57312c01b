/*
 * Computes, stores and records the approval state of achievements. GetApprovalData is the core: it
 * reads the achievement's history for the configured approval triggers, keeps the last unapproved
 * change per field, and overlays the latest AchApprove status recorded since that change. The
 * batch lookups and SetAndSaveApprovalData build on it, the latter writing the resulting count and
 * status onto the achievement and its current history row. AgreeToAchChanges approves everything
 * at once, while ApproveChanges hands field decisions to an overload and then files a note titled
 * after the resulting status.
 */
using Attain.Contract.Dtos;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Core.Utility;
using Attain.Storage.Entities;
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Attain.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract;
using Attain.Storage;

namespace Attain.Core.Utility
{
    public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
    {
        public IList<PendingAgreementItemModel> GetApprovalData(int achId, bool showOnlyPending = false)
        {
            var approveTriggers = Db.Set<REFSetting>().GetApproveTriggers();
            var statusesNotToShow = new List<ApproveStatus> { ApproveStatus.Approved, ApproveStatus.Reverted }; // Archived has no ApproveStatus here
            // Only history for fields named by the approval trigger settings is considered.
            var history = GetAchHistory(achId, approveTriggers.Select(x => x.Trigger).ToList());

            // Field names are compared in lower case, and the last unapproved entry in the order
            // returned by GetAchHistory represents each field; earlier unapproved edits of the
            // same field are not listed.
            var actions = history
                .Where(x => x.RequiresApproval && x.ApprovedBy == 0)
                .GroupBy(x => x.FieldName.ToLower())
                .Select(g => new { Key = g.Key, History = g.LastOrDefault() })
                .Select(x => new PendingAgreementItemModel()
                {
                    HistoryVersion = x.History.Version,
                    Version = x.History.Version,
                    Name = x.History.FieldName,
                    FieldName = x.History.FieldTitle,
                    Category = x.History.Category,
                    ChangedAt = x.History.ChangedAt,
                    NameChangedBy = x.History.NameChangedBy,
                    NewValue = x.History.NewValue,
                    Created = x.History.Created,
                    ApproveStatus = x.History.Approve
                })
                .ToList();

            // The most recently modified AchApprove row per field, ordered by descending Id so
            // that FirstOrDefault below picks the highest Id when several match.
            var currentStatuses = Db.Set<AchApprove>().Where(x => x.AchId == achId).ToList().GroupBy(x => x.FieldName).Select(g => g.OrderByDescending(e => e.ModifiedAt).First()).Select(x => new { x.Id, x.FieldName, x.ApproveStatus, x.ModifiedAt }).OrderByDescending(x => x.Id).ToList();

            foreach (var ai in actions)
            {
                // The most recent approved entry for the same field supplies the value shown as
                // the old one; if the field was never approved, the old-value and last-approval
                // properties stay unset.
                var lastApprovedAction = history.LastOrDefault(x => x.FieldTitle == ai.FieldName && x.ApprovedBy != 0);
                if (lastApprovedAction != null)
                {
                    ai.OldValue = lastApprovedAction.NewValue;
                    ai.LastApprovedAt = lastApprovedAction.ApprovedAt;
                    ai.LastApprovedBy = lastApprovedAction.ApprovedBy;
                    ai.NameLastApprovedBy = lastApprovedAction.NameApprovedBy;
                }

                // A stored status only overrides the history's status when it was recorded at or
                // after the pending change; an approval older than the latest edit is ignored.
                var currentStatus = currentStatuses.FirstOrDefault(f => f.FieldName.ToLower() == ai.Name.ToLower() && f.ModifiedAt >= ai.ChangedAt);
                if (currentStatus != null)
                {
                    ai.ApproveStatus = currentStatus.ApproveStatus;
                }
            }

            // Approved and Reverted fields are dropped here; without the flag every field is
            // returned, which SetAndSaveApprovalData uses as its count.
            if (showOnlyPending)
            {
                actions = actions.Where(x => !statusesNotToShow.Contains(x.ApproveStatus)).ToList();
            }

            return actions;
        }

        public async Task<IReadOnlyDictionary<int, AgreementInfoModel>> GetAchievementAgreementBatchAsync(IList<SqlAchItemDto> achievements)
        {
            var result = new Dictionary<int, AgreementInfoModel>();
            // A null or empty input and an account without the agreement feature both return an
            // empty dictionary rather than throwing.
            if (achievements == null || achievements.Count == 0)
            {
                return result;
            }

            var accountHasApprovalSource = AccountContext.Service.HasFeature((int)Attain.Contract.Enums.FeatureType.AgreementEnabled);
            if (!accountHasApprovalSource)
            {
                Log.Warning("Account does not have access to the Approval feature in AchievementsUtilityService.GetAchievementAgreementBatchAsync.");
                return result;
            }

            var db = Db;
            var acc = AccountContext.Current;
            var isAdmin = acc.IsAdmin;

            // The user counts as top manager when no CORIndToInd row names their individual as
            // child.
            var isTopManager = !await db.Set<CORIndToInd>().AsNoTracking().AnyAsync(x => x.ChildId == acc.IndividualId);
            var rangesByAchId = await GetAvailableAchRangePointsAsync(achievements, acc.IndividualId, db);

            foreach (var dto in achievements)
            {
                if (!result.ContainsKey(dto.Id))
                {
                    // The ranges lookup uses the indexer, so it must contain every dto id; a
                    // duplicate dto id keeps only its first result.
                    result[dto.Id] = dto.GetAchItemModelAgreementFromDto(rangesByAchId[dto.Id], isTopManager, isAdmin);
                }
            }
            return result;
        }

        /// <summary>
        /// The work runs synchronously and the finished dictionary is wrapped in a completed task.
        /// </summary>
        public Task<IReadOnlyDictionary<int, IList<PendingAgreementItemModel>>> GetAchievementPendingApprovalsBatchAsync(int[] achIds)
        {
            var result = new Dictionary<int, IList<PendingAgreementItemModel>>();
            if (achIds == null || achIds.Length == 0)
            {
                return Task.FromResult((IReadOnlyDictionary<int, IList<PendingAgreementItemModel>>)result);
            }

            var accountHasApprovalSource = AccountContext.Service.HasFeature((int)Attain.Contract.Enums.FeatureType.AgreementEnabled);
            if (!accountHasApprovalSource)
            {
                Log.Warning("Account does not have access to the Approval feature in AchievementsUtilityService.GetAchievementPendingApprovalsBatchAsync.");
                return Task.FromResult((IReadOnlyDictionary<int, IList<PendingAgreementItemModel>>)result);
            }

            // Non-positive and repeated ids are discarded before the query.
            var ids = achIds.Where(id => id > 0).Distinct().ToArray();
            // Achievements that do not exist or have HideApproval set are skipped without a key.
            foreach (var id in Db.Set<CORAch>().AsNoTracking().Where(a => ids.Contains(a.Id) && !a.HideApproval).Select(a => a.Id).ToList())
            {
                var pending = GetApprovalData(id, true);
                // Only achievements with at least one pending field get an entry, so a missing key
                // means nothing pending.
                if (pending.Count > 0)
                {
                    result[id] = pending;
                }
            }

            return Task.FromResult((IReadOnlyDictionary<int, IList<PendingAgreementItemModel>>)result);
        }

        public void SetAndSaveApprovalData(int achId)
        {
            // Single throws if the id matches no row.
            var corAch = Db.Set<CORAch>().Single(x => x.Id == achId);
            SetAndSaveApprovalData(Db, corAch);
        }

        public int SetAndSaveApprovalData(AttainDbContext db, CORAch corAch)
        {
            // The history row of the achievement's current version, updated alongside the
            // achievement when found.
            var currentAchHistory = db.Set<CORAchHistory>().FirstOrDefault(x => x.Id == corAch.Id && x.Version == corAch.Version);
            // All unapproved trigger fields are counted regardless of their AchApprove status,
            // because showOnlyPending is false.
            var actions = GetApprovalData(corAch.Id);
            var countActions = actions.Count;

            CORAch toUpdate = corAch;
            // If the passed entity is not tracked by this context, changes on it would not be
            // saved, so a tracked copy is loaded and written instead.
            if (db.Entry(corAch).State == EntityState.Detached)
            {
                Log.Warning($"Approval data of achievement #{corAch.Id} is saved through a context that does not track it (thread-local Db after an await?); reloading the row to persist the result.");
                toUpdate = db.Set<CORAch>().Single(x => x.Id == corAch.Id);
            }

            // Zero actions means Approved with agreement; three actions give Agree false,
            // PendingApproval and a pending count of 3.
            var agree = countActions == 0;
            var status = agree ? ApproveStatus.Approved : ApproveStatus.PendingApproval;
            var pendingAgreeCount = agree ? 0 : countActions;
            toUpdate.Agree = agree;
            toUpdate.Approve = status;
            toUpdate.PendingAgreeCount = pendingAgreeCount;

            // Mirrors the values onto the caller's instance so it matches the reloaded row.
            if (!ReferenceEquals(toUpdate, corAch))
            {
                corAch.Agree = agree;
                corAch.Approve = status;
                corAch.PendingAgreeCount = pendingAgreeCount;
            }
            if (currentAchHistory != null)
            {
                currentAchHistory.Agree = agree;
                currentAchHistory.Approve = status;
                currentAchHistory.PendingAgreeCount = countActions;
            }
            db.SaveChangesNonHistorical();
            return countActions;
        }

        public bool IsAgreementNoteRequired(int achId, int statusId, int typeId)
        {
            // Skip(1) drops the newest history row before filtering, so this finds the most recent
            // agreed version before the current one.
            var lastApproved = Db.Set<CORAchHistory>()
                .Where(x => x.Id == achId)
                .OrderByDescending(x => x.HistoryId)
                .Skip(1)
                .Where(x => x.Agree)
                .FirstOrDefault();

            // A note is required when no earlier agreed version exists, or when status or type
            // differ from it; for example, a previously agreed StatusId 4 against a current 5
            // returns true.
            if (lastApproved != null)
            {
                if (lastApproved.StatusId != statusId || lastApproved.TypeId != typeId)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        public async Task<AchItemModel> AgreeToAchChangesAsync(int id, string note)
        {
            // Runs synchronously on the calling thread; the task is already completed when
            // awaited.
            return await Task.FromResult(AgreeToAchChanges(id, note));
        }

        public AchItemModel AgreeToAchChanges(int id, string note)
        {
            Log.Info($"Requested agreement on an core item (ID:{id}).");
            var watchMain = new Stopwatch();
            watchMain.Start();

            var acc = AccountContext.Current;
            AccountContext.Service.ValidateFeature((int)Attain.Contract.Enums.FeatureType.AgreementEnabled);

            var corAch = LoadAchWithNavigations(id);

            // The note rule applies only when both the status and the item type ask for it; a null
            // status or type skips the check.
            if (corAch.Status?.ReqAgreeNote == true && corAch.ItemType?.ReqAgreeNote == true)
            {
                var reqAgreeNote = IsAgreementNoteRequired(id, corAch.StatusId, corAch.TypeId);
                if (reqAgreeNote && string.IsNullOrWhiteSpace(note))
                {
                    throw new ValidationException("Approving changes requires a note.")
                    {
                        Errors = new List<ValidationErrorModel>
                        {
                            new ValidationErrorModel{ Message = "Approving changes requires a note." },
                        }
                    };
                }
            }

            corAch.Approve = ApproveStatus.Approved;
            corAch.Agree = true;
            corAch.Confirm = false;
            // Each agreement raises AgreeCount, which the activity feed groups on to show one
            // agreement entry per value.
            corAch.AgreeCount += 1;
            corAch.PendingAgreeCount = 0;

            Db.Set<CORAch>().Update(corAch);

            // Every outstanding field approval for the achievement is closed as part of the same
            // agreement.
            foreach (var approve in Db.Set<AchApprove>().Where(x => x.AchId == id && x.ApproveStatus != ApproveStatus.Approved && x.ApproveStatus != ApproveStatus.Reverted)) // Archived has no ApproveStatus here
            {
                approve.ApproveStatus = ApproveStatus.Approved;
                Db.Set<AchApprove>().Update(approve);
            }

            // Saved before the note is created and suggestions are regenerated.
            Db.SaveChanges();

            if (!string.IsNullOrWhiteSpace(note))
            {
                var noteModel = new NoteModel()
                {
                    AchId = id,
                    Title = "Changes Approved",
                    Text = note,
                    Type = new TypItemModel { InternalId = "npr" },
                };

                Utility.Notes.CreateNoteItem(null, id, noteModel, noteModel.IndicatorId, true);
            }

            Utility.Achievements.GenerateSuggestionsForAch(corAch.Id, false);

            var model = corAch.ToModel(Db, acc);

            watchMain.Stop();
            Log.TraceApi(Utils.GetMethodName(), Utils.GetMethodName(), watchMain.Elapsed);

            return model;
        }

        public async Task<AchItemModel> ApproveChangesAsync(int achId, ApprovalModel changes)
        {
            return await Task.FromResult(ApproveChanges(achId, changes));
        }

        public AchItemModel ApproveChanges(int achId, ApprovalModel changes)
        {
            Log.Info($"Requested to approve changes made to achievement #{achId}.");
            var watchMain = new Stopwatch();
            watchMain.Start();

            // A note is mandatory for every decision.
            if (string.IsNullOrWhiteSpace(changes.Note))
            {
                throw new AttainException("Saving changes requires a note.");
            }

            var changedStatus = default(ApproveStatus);
            // The overload applies the per-field decisions and reports the resulting status
            // through changedStatus, which picks the note title below.
            var achPending = ApproveChanges(achId, changes?.Fields, out changedStatus);

            var noteModel = new NoteItemModel()
            {
                Type = new TypItemModel { InternalId = "npr" },
                Text = changes.Note,
            };
            switch (changedStatus)
            {
                case ApproveStatus.ApprovedWithChange:
                    noteModel.Title = "Approved With Change";
                    break;
                case ApproveStatus.Approved:
                    noteModel.Title = "Approved";
                    break;
                case ApproveStatus.NotApproved:
                    noteModel.Title = "Discussion Needed";
                    break;
                case ApproveStatus.PendingApproval:
                // PendingApproval and any status not listed fall back to the same title.
                default:
                    noteModel.Title = "Manager Approval";
                    break;
            }
            Utility.Notes.CreateNoteItem(null, achId, noteModel, default, true);

            GenerateSuggestionsForAch(achId, false);

            watchMain.Stop();
            Log.TraceApi(GetType().Name, Utils.GetMethodName(), watchMain.Elapsed);

            return achPending;
        }
    }
}
