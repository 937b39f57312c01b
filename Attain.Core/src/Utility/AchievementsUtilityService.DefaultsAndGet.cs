/*
 * Holds the achievement-service members for defaults, creation eligibility, owner-link rules and
 * loading one achievement. GetDefault builds a new AchModel from the fiscal-year settings and the
 * default status and type, each with a fallback, and then optionally adds a link to the signed-in
 * individual. That link's type comes from GetDefaultIndLinkType, called through
 * GetDefaultLinkedInd. GetAsync checks access, loads the CORAch with its related rows, and runs
 * feature-gated loaders concurrently. It then processes pending agreements, notifications and
 * quality rating, collecting per-step timings into a log string as it goes.
 * RecalculateApprovalsForReachedLiveDatesAsync walks every individual whose account live date has
 * passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;

namespace Attain.Core.Utility {
    /// <summary>AchievementsUtilityService</summary>
    public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService {
        /// <summary>
        /// Recalculates the approvals of every individual linked to an active account whose
        /// <c>LiveDate</c> has been reached.
        /// </summary>
        /// <returns>Count of individuals processed (0 when none reached their live date yet).</returns>
        public async Task<int> RecalculateApprovalsForReachedLiveDatesAsync() {
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            // Distinct ensures that an individual with several qualifying accounts is recalculated
            // only once. The live date is compared against UTC now.
            System.Collections.Generic.List<int> indIds = await Db.Set<CORAccount>().Where(x => x.Active && x.IndId != null && x.LiveDate.HasValue && x.LiveDate.Value <= DateTime.UtcNow).Select(x => x.IndId !.Value).Distinct().ToListAsync();
            Log.Info($"RecalculateApprovalsForReachedLiveDates: found {indIds.Count} individuals with reached live date.");
            // Individuals are recalculated one at a time, each awaited before the next starts.
            foreach (var indId in indIds)
                await RecalculateApprovalForIndIdAsync(indId);
            sw.Stop();
            Log.Info($"RecalculateApprovalsForReachedLiveDates completed: {indIds.Count} individuals processed in {sw.Elapsed.TotalSeconds:F1}s.");
            return indIds.Count;
        }

        /// <summary>Determines whether the user is able to create an achievement</summary>
        [LogBefore("determine whether user can create an achievement")]
        public bool CanCreate() {
            // A user with no linked individual can always create.
            if (AccountContext.Current.IndividualId < 1)
                return true;
            var m = ManagerAchievementsCount();
            // Creation is allowed when the setting is off or the count is nonzero.
            // ManagerAchievementsCount returns -1 when there are no manager links, and -1 is
            // nonzero, so that case also allows creation.
            return !Db.Set<REFSetting>().GetSetting<bool>(x => x.CreateRequiresManagerAchievement) || m != 0;
        }

        public int ManagerAchievementsCount() {
            var startDate = Db.Set<REFSetting>().GetSetting<string>(x => x.AchStartDateDefault);
            var endDate = Db.Set<REFSetting>().GetSetting<string>(x => x.AchEndDateDefault);
            // The start and end settings are joined with "-" into one range string. Below,
            // fyRange[0] is used as the range start and fyRange[1] as the range end.
            var fyRange = Core.Contract.Misc.Utils.GetFiscalYearRange($"{startDate}-{endDate}");
            int achievementCount = 0;
            var accContext = AccountContext.Current;
            var loggedInIndId = accContext.IndividualId;
            if (loggedInIndId < 1)
                return -1;
            // These are links where the signed-in individual is the child with RoleId 5; each
            // ParentId is treated as a manager.
            var linkedIndsTask = Db.Set<CORIndToInd>().Where(x => x.ChildId == loggedInIndId && x.RoleId == 5).ToListAsync();
            // Wait and Result block synchronously on the query tasks.
            linkedIndsTask.Wait();
            if (linkedIndsTask.Result.Count == 0)
                return -1;
            foreach (var linkedInd in linkedIndsTask.Result) {
                var managerId = linkedInd.ParentId;
                // This counts each manager's RoleId 3 achievements that overlap the fiscal range,
                // treating a missing start or end as open-ended. For example, an achievement with
                // no StartDate whose EndDate is on or after fyRange[0] is counted.
                var c = Db.Set<CORAchToInd>().Where(x => x.IndId == managerId && x.RoleId == 3 && ((x.Ach.StartDate == null || x.Ach.StartDate.Value <= fyRange[1]) && (x.Ach.EndDate == null || x.Ach.EndDate.Value >= fyRange[0]))).CountAsync();
                c.Wait();
                achievementCount += c.Result;
            }
            // The result is the sum across all managers, which is 0 when the managers have no
            // matching achievements.
            return achievementCount;
        }

        /// <summary>AchievementsUtilityService</summary>
        public AchievementsUtilityService(CoreDependencies coreDependencies) : base(coreDependencies) {
        }

        /// <summary>Gets the default item.</summary>
        /// <returns>AchModel</returns>
        public async Task<AchModel> GetDefaultAsync() {
            var item = GetDefault();
            // The result is computed synchronously and wrapped in a completed task.
            return await Task.FromResult(item);
        }
        public AchModel GetDefault(bool skipDefaultLinkedInd = false) {
            var accountContext = AccountContext.Current;
            var startDate = Db.Set<REFSetting>().GetSetting<string>(x => x.AchStartDateDefault);
            var endDate = Db.Set<REFSetting>().GetSetting<string>(x => x.AchEndDateDefault);
            var fyRange = Core.Contract.Misc.Utils.GetFiscalYearRange($"{startDate}-{endDate}");
            // The preferred status is an open, default status of subject 3. The fallback matches
            // the title case-insensitively by lowercasing it.
            var status = Db.Set<REFStatus>()
                .Include(s => s.ItemType)
                .Include(s => s.Subject)
                .FirstOrDefault(s => s.Open && s.Default && s.SubjectId == 3);
            if (status == null)
                status = Db.Set<REFStatus>()
                .Include(s => s.ItemType)
                .Include(s => s.Subject).FirstOrDefault(s => s.Title.ToLower() == "open - on target");
            // The preferred type is an active default type of subject 3, falling back to any
            // active type of that subject.
            var type = Db.Set<REFType>().Include(t => t.Subject)
                .FirstOrDefault(t => t.SubjectId == 3 && t.Active && t.Default);
            if(type == null)
                type = Db.Set<REFType>().Include(t => t.Subject)
                .FirstOrDefault(t => t.SubjectId == 3 && t.Active);
            var tmp = new AchModel() {
                StartDate = fyRange[0],
                EndDate = fyRange[1],
                Status = status?.ToItemModel(),
                Type = "ach",
                ItemType = type?.ToItemModel()?? new TypItemModel(),
                Deliverables = new List<DeliverableItemModel>(1) { Utility.Deliverables.GetDefault(true),  },
                Complete = 0
            };
            // Callers can skip the automatic link to the signed-in individual.
            if (!skipDefaultLinkedInd) 
                tmp.IndLinks = GetDefaultLinkedInd(tmp.ItemType.Id);
            return tmp;
        }
        public List<IndItemLinkedToAchModel> GetDefaultLinkedInd(int itemTypeId) {
            var defaultLinkType = GetDefaultIndLinkType(itemTypeId);
            var acc = AccountContext.Current;
            var tmp = new List<IndItemLinkedToAchModel>();
            // Without a linked individual, the list is returned empty. If the individual row is
            // missing, a null model is passed to the constructor.
            if(acc.IndividualId > 0) {
                var defInd = Db.Set<CORInd>().Include(i => i.Status).Include(i => i.ItemType)
                    .ThenInclude(t => t.Subject).FirstOrDefault(x => x.Id == acc.IndividualId);
                var m = defInd?.ToItemModel(true);
                tmp.Add(new IndItemLinkedToAchModel(m) {
                    LinkTypeId = defaultLinkType,
                    LinkType = E2M.GetAch2IndLinkTypeName(defaultLinkType)
                });
            }
            return tmp;
        }
        public int GetDefaultIndLinkType(int itemTypeId) {
            // The type's AutoLinkTypeId wins when it is above 0, then the
            // AchToIndAutoLinkSignedInUser setting when it is above 0, and Owner otherwise. For
            // example, null and 0 give Owner.
            var linkTypeId = Db.Set<REFType>().Include(x => x.Subject).FirstOrDefault(x => x.Id == itemTypeId)?.AutoLinkTypeId;
            var userRoleToAchTypeId = Db.Set<REFSetting>().GetSetting<int?>(x => x.AchToIndAutoLinkSignedInUser);
            if(!linkTypeId.HasValue || linkTypeId.Value <= 0) {
                if(userRoleToAchTypeId.HasValue && userRoleToAchTypeId.Value > 0)
                    return userRoleToAchTypeId.Value;
                return ApiConst.LinkType.Owner;
            }
            return linkTypeId.Value;
        }



        public static bool HasOwnerLink(IEnumerable<IndItemLinkedToAchModel> indLinks) {
            if(indLinks == null)
                return false;
            // A link counts as an owner only if its Id is positive and its link type maps to the
            // same role id as Owner, so any link type sharing that role qualifies.
            return indLinks.Any(x => x.Id > 0 && E2M.LinkTypeIdToRoleId(x.LinkTypeId) == E2M.LinkTypeIdToRoleId(ApiConst.LinkType.Owner));
        }

        /// <summary>Return true if the caller is required to supply an initial owner.</summary>
        public static bool IsRequiredOwnerMissing(IEnumerable<IndItemLinkedToAchModel> indLinks, int creatorIndId) {
            // A creator with no individual needs no owner only when there are no links with a
            // positive Id. For example, creatorIndId 0 with an empty list gives false, while
            // creatorIndId 5 with an empty list gives true.
            if(creatorIndId <= 0) {
                if(indLinks == null || !indLinks.Any(x => x.Id > 0))
                    return false;
            }
            return !HasOwnerLink(indLinks);
        }
        
        public async Task<int?> GetWorkspaceIdAsync(int id) {
            // The query runs untracked and returns null when no achievement has this Id.
            return await Db.Set<CORAch>().AsNoTracking().Where(a => a.Id == id).Select(a => a.WorkspaceId).FirstOrDefaultAsync();
        }

        public async Task<AchModel> GetAsync(int id) {
            Log.Info($"Requested achievement.");
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var swInternal = new System.Diagnostics.Stopwatch();
            swInternal.Start();
            string internalLogs = "";
            var acc = AccountContext.Current;
            // An account with RoleId 1 is treated as admin for the pending-agreement processing.
            var isAdmin = acc.RoleId == 1;
            var newSecurity = Db.Set<REFSetting>().GetSetting<bool>(x => x.NewSecurity);
            internalLogs += $"GetAch[Account]: {swInternal.ElapsedMilliseconds} ms; ";
            swInternal.Restart();
            // Access is checked before anything is loaded, and a failure throws AttainException.
            if(!Utility.Security.HasAccessToAchievement(id)) 
                throw new AttainException("Insufficient permissions to get the Achievement.");
            var a = Db.Set<CORAch>().Include(s => s.Status).Include(s => s.Image).Include(s => s.Status.Subject).Include(s => s.ItemType)
                .Include(s => s.ItemType.Subject).Include(s => s.ReviewStatus).Include(s => s.ReviewStatus.Subject)
                .Where(x => x.Id == id).SingleOrDefault() ?? throw new AttainException($"Achievement #{id} not found.");
            var ach = a.ToModel(Db, null, 0);
            ach.AchType = a.ItemType?.InternalRef;
            if(AccountContext.Service.HasFeature((int)FeatureType.ReviewAchievements)) {
                ach.InReview = a.InReview;
                // Review data is filled only when the review feature is on, and an empty Review
                // string becomes null.
                ach.Review = string.IsNullOrEmpty(a.Review) == true ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<ReviewItemModel[]>(a.Review);
            }
            internalLogs += $"GetAch[AchToAchModel]: {swInternal.ElapsedMilliseconds} ms; ";
            swInternal.Restart();
            // Each loader returns a timing fragment; all of them run concurrently and their texts
            // are joined into the log. Deliverables are loaded regardless of features.
            var loadTasks = new List<Task<string>>();
            if(AccountContext.Service.HasFeature((int)FeatureType.LinkedAchievementsEnabled))
                loadTasks.Add(TryGetLinkedAchievementsAsync(ach));
            if(AccountContext.Service.HasFeature((int)FeatureType.LinkedIndividualsEnabled))
                loadTasks.Add(TryGetLinkedIndividualsAsync(ach));
            if(AccountContext.Service.HasFeature((int)FeatureType.AchievementSecurity))
                loadTasks.Add(TryGetAchievementSecurityAsync(ach, a));
            if(AccountContext.Service.HasFeature((int)FeatureType.StickyNotesEnabled))
                loadTasks.Add(TryGetAchievementNotesAsync(ach));
            if(AccountContext.Service.HasFeature((int)FeatureType.HyperlinksAddEnabled)) {
                loadTasks.Add(TryGetAchievementHyperlinksAsync(ach));
                loadTasks.Add(TryGetAchievementAttachmentsAsync(ach));
            }
            if(AccountContext.Service.HasFeature((int)FeatureType.CustomerDataSynchronization)) {
                loadTasks.Add(TryGetAchievementIntegratedSystemsAsync(ach));
                loadTasks.Add(TryGetAchievementExternalObjectsAsync(ach));
            }
            loadTasks.Add(TryGetAchievementDeliverablesAsync(ach));
            if(AccountContext.Service.HasFeature((int)FeatureType.IndicatorsEnabled))
                loadTasks.Add(TryGetAchievementIndicatorsAsync(ach));
            string[] results = await Task.WhenAll(loadTasks);
            internalLogs += string.Join("", results);
            Log.Info(internalLogs);
            // isSelfService is true when the signed-in individual is the child in any CORIndToInd
            // link.
            bool isSelfService = Db.Set<CORIndToInd>().Count(x => x.ChildId == acc.IndividualId) > 0;
            // These are the Ind2Id values linked to the signed-in individual in the Above
            // direction.
            var subordinates = Db.Set<CORIndToIndInheritance>().Where(x => x.Ind1Id == acc.IndividualId && x.Direction == Direction.Above).Select(x => x.Ind2Id).ToList();
            // Each linked achievement with a pending agreement gets the basic processing, and then
            // the achievement itself gets the full processing.
            foreach(var c in ach.AchLinks.Where(x => x.Agreement.Pending)) {
                ProcessPendingAgreementBasic(c, subordinates, acc.IndividualId, isSelfService, isAdmin);
            }
            ProcessPendingAgreementFull(ach, subordinates, acc.IndividualId, isSelfService, isAdmin);
            internalLogs += $"GetAch[PendingAgreement]: {swInternal.ElapsedMilliseconds} ms; ";
            swInternal.Restart();

            UpdateNotificationsInAchModel(ach, id, acc, newSecurity);
            internalLogs += $"GetAch[Notifications]: {swInternal.ElapsedMilliseconds} ms; ";
            swInternal.Restart();
            // The stopwatch is passed by ref so the method can use it and restart it, and the text
            // it returns is appended.
            internalLogs += TryGetAchievementQualityRating(ach, ref swInternal);
            sw.Stop();
            // The total elapsed time is traced under the caller's class and method names.
            this.Log.TraceApi(Core.Contract.Misc.Utils.GetClassName(), Core.Contract.Misc.Utils.GetMethodName(), sw.Elapsed);
            return ach;
        }
    }
}
