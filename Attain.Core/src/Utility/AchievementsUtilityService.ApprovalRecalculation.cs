using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Core.Contract;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Hangfire;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using Attain.Contract.Models;
using System.Linq;
using System.Threading.Tasks;
using Attain.Core.Contract.Configuration;
using System.Text.Json;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using System.Reflection;
using Attain.Contract.Logging;


namespace Attain.Core.Utility
{

    public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
    {
        private Attain.Contract.Models.AchItemModel ApproveChanges(int achId, ICollection<ApprovalFieldModel> changes, out ApproveStatus status)
        {
            // Get parameters
            var ctx = AccountContext.Current;

            // Validate feature
            AccountContext.Service.ValidateFeature((int)FeatureType.AgreementEnabled);

            // Get ach data
            CORAch ach = LoadAchWithNavigations(achId);

            var versions = changes.Select(x => x.HistoryVersion).Distinct().ToList();

            var achHistoryValues = Db.Set<CORAchHistory>()
                .Where(x => x.Id == achId && versions.Contains(x.Version))
                .ToList();

            var achApprove = Db.Set<AchApprove>()
                .Where(x => x.AchId == achId && versions.Contains(x.AchHistoryVersion))
                .ToList();

            foreach (var change in changes)
            {
                var fieldName = change.Name;
                var isDescription = fieldName.ToLower() == "description";

                // Description must always use the highest version in its changesSet.
                // Other approvals may appear first if they were created after other edits (e.g., status
                // edited after description was changed), which would cause the description to be reverted
                // to an intermediate state instead of the true prior value.
                var version = isDescription ? versions.Max() : change.HistoryVersion;

                var achHist = achHistoryValues.FirstOrDefault(x => x.Version == version);

                var propInfo = isDescription ? null : achHist.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(f => f.Name.ToLower() == fieldName.ToLower());

                var dbAchApproveRec = achApprove.FirstOrDefault(x => x.FieldName.ToLower() == fieldName.ToLower());

                var fieldDbName = propInfo?.Name ?? fieldName;
                var fieldValue = propInfo?.GetValue(achHist) ?? change.NewValue;

                switch (change.ApproveStatus)
                {
                    case ApproveStatus.Reverted:
                        // Get achHistory values for given ach and given field
                        CORAchHistory prevAchHistRec = GetPrevAchHistory(fieldDbName, fieldValue, ach.Id, version);

                        // Get achApprove values for given ach and given field
                        AchApprove prevAchApproveRecP1 = GetPrevValueFromAchApprove(fieldDbName, ach.Id, version);

                        // Get the more recent value of achHistory and achApprove
                        // For achApprove - compare ModifiedAt
                        bool achHistIsLatest = prevAchHistRec != null && prevAchApproveRecP1 != null && prevAchHistRec.ModifiedAt >= prevAchApproveRecP1.ModifiedAt ||
                            prevAchHistRec != null && prevAchApproveRecP1 == null;
                        bool achApproveIsLatest = prevAchHistRec != null && prevAchApproveRecP1 != null && prevAchApproveRecP1.ModifiedAt >= prevAchHistRec.ModifiedAt ||
                            prevAchApproveRecP1 != null && prevAchHistRec == null;

                        if (achHistIsLatest)
                        {
                            CORAch.RevertFieldFromHistory(isDescription ? nameof(CORAch.Description) : fieldDbName, prevAchHistRec, ach);
                        }
                        else if (achApproveIsLatest)
                        {
                            try
                            {
                                CORAch.RevertFieldFromApprovalTable(isDescription ? nameof(CORAch.Description) : fieldDbName, prevAchApproveRecP1.FieldValue, ach);
                            }
                            catch (Exception ex)
                            {
                                Log.Error($"Something went wrong while reverting the {fieldDbName}. Exception: {ex.Message} {ex.InnerException?.Message ?? ""}. StackTrace: {ex.StackTrace}.");
                                throw new AttainException($"Something went wrong while reverting the {fieldDbName}.");
                            }
                        }
                        else
                        {
                            throw new AttainException("Nothing to revert.");
                        }
                        break;

                    case ApproveStatus.PendingApproval: break;
                    case ApproveStatus.Approved: break;
                    case ApproveStatus.ApprovedWithChange: break;
                }

                // First check if given field exists in the output or not.
                if (dbAchApproveRec != null && dbAchApproveRec.Version == ach.Version)
                {
                    // Then do as the following.
                    dbAchApproveRec.FieldValue = fieldValue.ToString();
                    dbAchApproveRec.ApproveStatus = change.ApproveStatus;
                    dbAchApproveRec.AchHistoryVersion = ach.Version;
                    Db.Set<AchApprove>().Update(dbAchApproveRec);
                }
                else
                {
                    dbAchApproveRec = new AchApprove()
                    {
                        AchId = achId,
                        AchHistoryVersion = ach.Version,
                        FieldName = fieldDbName,
                        FieldValue = fieldValue.ToString(),
                        ApproveStatus = change.ApproveStatus
                    };
                    achApprove.Add(dbAchApproveRec);
                    Db.Set<AchApprove>().Add(dbAchApproveRec);
                }
            }

            // Update DB status

            // Check if all selected fields have been approved, reverted or previously agreed.
            bool othersAreApproved = changes.All(c => c.ApproveStatus == ApproveStatus.Approved || c.ApproveStatus == ApproveStatus.Reverted); // PreviouslyAgreed has no ApproveStatus here

            // Check if is approved manually (Revert) or PrevAgree.
            bool isApprovedManually = changes.Any(c => c.ApproveStatus == ApproveStatus.Reverted);

            // Check if pending.
            bool isPending = changes.Any(c => c.ApproveStatus == ApproveStatus.PendingApproval);

            if (othersAreApproved)
            {
                ach.Approve = isApprovedManually ? ApproveStatus.ApprovedWithChange : ApproveStatus.Approved;
                ach.Agree = true;
                ach.Confirm = false;
                ach.AgreeCount += 1;
                ach.PendingAgreeCount = 0;
                Db.Set<CORAch>().Update(ach);

                Db.SaveChanges();
            }
            else
            {
                // If Rejected show it as such, otherwise as Pending.
                ach.Approve = isPending ? ApproveStatus.PendingApproval : ApproveStatus.NotApproved;
                Db.Set<CORAch>().Update(ach);

                Db.SaveChanges();
            }

            status = ach.Approve;
            return ach.ToModel(Db, ctx);
        }

        private CORAchHistory GetPrevAchHistory(string propName, object propValue, int achId, int version)
        {
            if (propName == "EndDate" || propName == "NextDate" || propName == "StartDate")
            {
                DateTime? dt = propName == "EndDate" || propName == "NextDate" || propName == "StartDate" ?
                    propValue != (object)"" ? (DateTime?)propValue : null
                    : default(DateTime);

                if (propName == "EndDate")
                {
                    // Query to get results where EndDate is not equal dt.
                    return Db.Set<CORAchHistory>()
                        // Get records where Previous EndDate not equal dt
                        .Where(x => x.EndDate != dt)
                        // Return those that belongs to ach and have for smaller version AND are "agreed" version.
                        .Where(x => x.Id == achId && x.Version < version && x.Agree == true)
                        .OrderByDescending(x => x.HistoryId)
                        .FirstOrDefault();
                }
                else if (propName == "StartDate")
                {
                    // Query to get results where StartDate is not equal dt.
                    return Db.Set<CORAchHistory>()
                        // Get records where Previous StartDate not equal dt
                        .Where(x => x.StartDate != dt)
                        // Return those that belongs to ach and have for smaller version AND are "agreed" version.
                        .Where(x => x.Id == achId && x.Version < version && x.Agree == true)
                        .OrderByDescending(x => x.HistoryId)
                        .FirstOrDefault();
                }
                else if (propName == "NextDate")
                {
                    // Query to get results where NextDate is not equal dt.
                    return Db.Set<CORAchHistory>()
                        // Get records where Previous NextDate not equal dt
                        .Where(x => x.NextDate != dt)
                        // Return those that belongs to ach and have for smaller version AND are "agreed" version.
                        .Where(x => x.Id == achId && x.Version < version && x.Agree == true)
                        .OrderByDescending(x => x.HistoryId)
                        .FirstOrDefault();
                }
                else
                {
                    return null;
                }
            }

            return Db.Set<CORAchHistory>()
                // Get record where Previous prop value != prop value
                .WherePropertyNotEquals(propName, propValue)
                // Return those that belongs to ach and have for smaller version AND are "agreed" version.
                .Where(x => x.Id == achId && x.Version < version && x.Agree == true)
                .OrderByDescending(x => x.HistoryId)
                .FirstOrDefault();
        }

        private AchApprove GetPrevValueFromAchApprove(string propName, int achId, int version)
        {
            return Db.Set<AchApprove>()
                .Where(x => x.AchId == achId && x.FieldName.ToLower() == propName.ToLower() && x.AchHistoryVersion < version && x.ApproveStatus == ApproveStatus.Approved)
                .OrderByDescending(x => x.AchHistoryVersion)
                .FirstOrDefault();
        }

        ///<inheritdoc cref="IAchievementsUtilityService"/>
        public async Task RecalculateApprovalForIndIdAsync(int indId)
        {
            try
            {
                bool isActive = Db.Set<CORInd>()
                    .Include(x => x.Status)
                    .Single(x => x.Id == indId)
                    .Status.Open;

                if (!isActive)
                {
                    Log.Warning($"RecalculateApprovalDataForIndId didn't run because individual (Id={indId}) is inactive.");

                    return;
                }

                // Get all IndId related ACHs Ids.
                var achIds = await Db.Set<CORAchToInd>()
                    .Where(x => x.IndId == indId && x.Role.Mask == Role.Owner)
                    .Select(x => x.AchId).ToListAsync();

                // Build temp approval tables.
                await ValidateApprovalDataForGivenAchAsync(achIds, $"ownedBy-{indId}");
            }
            catch (Exception ex)
            {
                Log.Error("Error happened in RecalculateApprovalDataForIndId method. Exception message: " + ex.Message + ". StackTrace: " + ex.StackTrace);
                throw;
            }
        }


        /// <summary>
        /// To recalculate AchApprove data after triggers were modified
        /// </summary>
        /// <remarks> 
        /// To renew ach approval data.  
        /// <para> By recalculating ach history.</para>
        /// </remarks>
        public async Task ApproveTriggersProcessingAsync()
        {
            var sw = new Stopwatch();
            sw.Start();

            Log.Info($"Requested to recalculate Approve values after the triggers have been changed.");


            var currentTriggersSetting = await Db.Set<REFSetting>().FirstAsync(x => x.InternalRef == "ref*approve-triggers");
            var currentTriggers = string.IsNullOrWhiteSpace(currentTriggersSetting.Value)
                ? new List<string>()
                : currentTriggersSetting.Value
                    .Split(',', StringSplitOptions.None)
                    .Select(x => x.Trim().ToLower())
                    .ToList();

            var previousTriggersSetting = await Db.Set<REFSettingHistory>()
                .Where(x => x.InternalRef == "ref*approve-triggers" && x.Version == currentTriggersSetting.Version - 1)
                .FirstOrDefaultAsync();

            var previousTriggers = string.IsNullOrWhiteSpace(previousTriggersSetting?.Value)
                ? new List<string>()
                : previousTriggersSetting.Value
                    .Split(',', StringSplitOptions.None)
                    .Select(x => x.Trim().ToLower())
                    .ToList();

            var removedTriggers = previousTriggers.Except(currentTriggers).ToList();

            if (currentTriggers.Except(previousTriggers).ToList().Any())
            {
                Log.Info($"ApproveTriggersProcessing: validation for added triggers. Current: {string.Join(", ", currentTriggers)}; Previous: {string.Join(", ", previousTriggers)}.");
                await ValidateApprovalDataAsync(validateUnagreedOnly: false);
            }
            else if (removedTriggers.Any())
            {
                Log.Info($"ApproveTriggersProcessing: validation for removed triggers. Current: {string.Join(", ", currentTriggers)}; Previous: {string.Join(", ", previousTriggers)}.");
                await ValidateApprovalDataAsync(validateUnagreedOnly: true);
            }
            else
            {
                Log.Info($"ApproveTriggersProcessing: no trigger changes detected. Current: {string.Join(", ", currentTriggers)}; Previous: {string.Join(", ", previousTriggers)}.");
            }

            sw.Stop();
            Log.Info($"ApproveTriggersProcessing completed in {sw.Elapsed.TotalSeconds:F1}s.");
        }

        private async Task ValidateApprovalDataAsync(bool validateUnagreedOnly)
        {
            // Fiscal Year Range.
            var startString = Db.Set<REFSetting>().GetSetting<string>(x => x.AchStartDateDefault);
            var endString = Db.Set<REFSetting>().GetSetting<string>(x => x.AchEndDateDefault);

            // Build current fiscal year range.
            var thisFy = Utils.GetFiscalYearRange($"{startString}-{endString}");
            var thisFyStart = thisFy[0];
            var lastFyStart = thisFyStart.AddYears(-1);

            // This FY, last FY, older than last FY - 3 Steps in total.
            var thisFyAchIds = validateUnagreedOnly
                ? await Db.Set<CORAch>().Where(x => (x.EndDate == null || x.EndDate >= thisFyStart) && x.Agree == false).Select(x => x.Id).ToListAsync()
                : await Db.Set<CORAch>().Where(x => (x.EndDate == null || x.EndDate >= thisFyStart)).Select(x => x.Id).ToListAsync();
            await ValidateApprovalDataForGivenAchAsync(thisFyAchIds, "thisFyAchs");

            var lastFyAchIds = validateUnagreedOnly
                ? await Db.Set<CORAch>().Where(x => x.EndDate >= lastFyStart && x.EndDate < thisFyStart && x.Agree == false).Select(x => x.Id).ToListAsync()
                : await Db.Set<CORAch>().Where(x => x.EndDate >= lastFyStart && x.EndDate < thisFyStart).Select(x => x.Id).ToListAsync();
            await ValidateApprovalDataForGivenAchAsync(lastFyAchIds, "lastFyAchs");

            var olderThanLastFyAchIds = validateUnagreedOnly
                ? await Db.Set<CORAch>().Where(x => x.EndDate < lastFyStart && x.Agree == false).Select(x => x.Id).ToListAsync()
                : await Db.Set<CORAch>().Where(x => x.EndDate < lastFyStart).Select(x => x.Id).ToListAsync();
            await ValidateApprovalDataForGivenAchAsync(olderThanLastFyAchIds, "olderThanLastFyAchs");
        }

        /// <summary>
        /// Recalculates and saves the approval data (Agree, Approve, PendingAgreeCount) of the given
        /// achievements, one at a time; <paramref name="label"/> names the batch in the log.
        /// </summary>
        public async Task ValidateApprovalDataForGivenAchAsync(List<int> achIds, string label = "")
        {
            var sw = new Stopwatch();
            sw.Start();

            var changed = 0;
            foreach (var achId in achIds.Distinct())
            {
                var corAch = await Db.Set<CORAch>().SingleOrDefaultAsync(x => x.Id == achId);
                if (corAch == null)
                    continue;

                var agreedBefore = corAch.Agree;
                SetAndSaveApprovalData(Db, corAch);
                if (corAch.Agree != agreedBefore)
                    changed++;
            }

            sw.Stop();
            Log.Info($"ValidateApprovalDataForGivenAch[{label}]: {achIds.Count} achievement(s) validated, {changed} changed agreement, in {sw.Elapsed.TotalSeconds:F1}s.");
        }

    }// end of class

} // end of namespace
