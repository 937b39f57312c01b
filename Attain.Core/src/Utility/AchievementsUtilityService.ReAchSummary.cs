/*
 * Decides whether the current user may repeat an achievement by reading that user's achievement
 * item rows. Status rows carry a LimitCount that is used as a cooldown in seconds, and each past
 * successful trigger or pending approval fills one slot. GetReAchSummary builds type models first
 * and passes them into the status models, then hands both to GetCoreProgressAchievements for the
 * requested achievement. UserCanReAch answers with a response code: 201 when there is no active
 * status, and 200 with a wait time when every slot is still cooling down. UserCanReachAchievements
 * repeats the same slot calculation and returns history models for the requested fields that still
 * have fewer usable slots than their LimitPeriod.
 */
#pragma warning disable

using Attain.Contract.Models; 
using Attain.Core.Contract;
using Attain.Core.Contract.Utility; 
using Attain.Storage.Contract;   
using Attain.Storage.Entities; 
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web; 

namespace Attain.Core.Utility
{
    /// <summary>
    /// Provides utility functions for specific tasks  
    /// </summary>
    public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
    {
       /// <summary>
       /// Returns the first progress model built for this single achievement, or the default when
       /// none is produced.
       /// </summary>
       public async Task<AchModel> GetReAchSummary(int achId, short? regId)
        {
            // When regId is null, the reference is compared to short.MinValue, so in practice only
            // rows without a reference match. Rows are further limited to the current user's own
            // items.
            var query = from b in this.dbContext.CORAchievementItem
                        where b.RefAchievementId == achId && (b.ReferenceId == null || b.ReferenceId == (regId ?? short.MinValue)) && b.RefEntityId == CoreEntityIdEnumModel.Achievement && b.UserCreate == Username
                        select b;


            // Rows are ordered by creation time so that the type and status lists keep their
            // insertion order.
            var items = await query
                .Where(o => o.Type == ItemTypeEnumModel.Status || o.Type == ItemTypeEnumModel.Type)
                .OrderBy(o => o.ItemCreate)
                .ToListAsync();

            // Type models must be built before status models, because each status model receives
            // the type list in its constructor.
            var typItemData = items
                .Where(o => o.Type == ItemTypeEnumModel.Type)
                .Select(o => new TypItemModel(o))
                .ToList();
            var staItemData = items
                .Where(o => o.Type == ItemTypeEnumModel.Status)
                .Select(o => new StaItemModel(o, typItemData))
                .ToList();



            // The single-element id list restricts the progress calculation to this achievement.
            var achievement = (await this.GetCoreProgressAchievements(staItemData, typItemData, new List<int> { achId })).FirstOrDefault();

            return achievement;
        }

        /// <summary>
        /// Valides if the user cand do the reachivement based on the current available  version
        /// </summary>
        /// <param name="achId"></param>
        /// <returns></returns>
        public async Task<Response<string>> UserCanReAch(int achId)
        {
            // The response starts as a success with a default message and is returned unchanged
            // when the user may repeat the achievement.
            Response<string> serverResp = new Response<string>(true, false, null, "Operation completed successfully");

            var query = from b in this.dbContext.CORAchievementItem
                        where
                        b.RefAchievementId == achId
                        && b.RefEntityId == CoreEntityIdEnumModel.Achievement
                        && b.UserCreate == Username
                        && b.RefUserId == this.Settings.UserId
                        select b;


            // Ordering by reference descending puts rows from the newest reference first, so the
            // first row identifies the latest version.
            var items = await query
                .Where(o => o.Type == ItemTypeEnumModel.Status)
                .OrderByDescending(o => o.ReferenceId)
                .ThenBy(o => o.ItemCreate)
                .ToListAsync();

            // With no status rows this becomes short.MinValue, so the filter below yields nothing
            // and the method returns code 201.
            var lastReference = items.FirstOrDefault()?.ReferenceId ?? short.MinValue;

            var staItemData = items.Where(o => o.ReferenceId == lastReference)
                .Select(o => new StaItemModel(o)).ToList();

            // Only the active status of the latest reference is evaluated.
            var currentStatus = staItemData.FirstOrDefault(o => o.IsActiveStatus);

            if (currentStatus == null)
            {
                serverResp.SetCode(true, 201, $"There are no status created for this Achievement.");
                return serverResp;
            }

            // History rows count only when their event redirects on success or on failure, tied to
            // the active status's reference.
            var pastTriggersExecuted = await this.dbContext.CORAchHistory
                .Include(o => o.COREvent)
                .Include(o => o.AchTrigger)
                .Where(o => o.RefRegistryId == currentStatus.ReferenceId
                        && o.RefEntityId == CoreEntityIdEnumModel.Achievement
                        && o.AchievementId == achId
                        && (o.COREvent.RefAchIdOnSuccess.HasValue || o.COREvent.RefAchIdOnFail.HasValue))
                .ToListAsync();

            // Each non-zero LimitCount becomes one slot, measured in seconds.
            var futureTriggers = staItemData.Where(o => o.Model.LimitCount != 0).Select(o => o.Model.LimitCount).ToList();

            // Only runs whose event redirects back to this same achievement on success count as
            // completed uses.
            var completedUses = pastTriggersExecuted
                .Where(o => o.COREvent.RefAchIdOnSuccess == achId)
                .Select(o => o.Last.Value)
                .ToList();

            var approveAch = await this.dbContext.AchApprove
                .Where(o => o.UserCreate == Username &&
                            o.RefAchievementId == achId &&
                            o.AchievementReferenceId == lastReference).ToListAsync();

            // Pending approvals also occupy slots, using their expiry date, or the current time
            // when no expiry date is set.
            var beingApproved = approveAch
                .Where(o => o.ApproveStatus == ApprovalStatusModel.Pending)
                .Select(o => o.ExpireDate ?? DateTime.UtcNow)
                .ToList();

            foreach (var dt in beingApproved)
            {
                completedUses.Add(dt);
            }


            // Each entry holds the date a slot frees up and whether it is already free; free slots
            // have no date.
            var usesToEval = new List<Tuple<DateTime?, bool>>();
            foreach (var trigger in futureTriggers)
            {
                if (trigger == 0)
                {
                    usesToEval.Add(new Tuple<DateTime?, bool>((DateTime?)null, true));
                    continue;
                }

                // A slot with no remaining use to pair with is free immediately.
                if (completedUses.Count == 0)
                {
                    usesToEval.Add(new Tuple<DateTime?, bool>((DateTime?)null, true));
                    continue;
                }

                // Slots and uses are paired in list order, and each slot consumes one use. For
                // example, a use at 10:00 with a trigger of 3600 gives 11:00.
                var uses = completedUses.FirstOrDefault();

                var validationDate = uses.AddSeconds(trigger);

                usesToEval.Add(new Tuple<DateTime?, bool>(validationDate, false));
                completedUses.RemoveAt(0);
            }

            var utcNow = DateTime.UtcNow;
            // Repeating is blocked only when at least one slot exists and every slot's date is
            // still in the future. A single free slot, or one already expired, allows it.
            var areUsesInvalid = usesToEval.Count > 0 && usesToEval.All(o => (o.Item1 != null && o.Item1.Value > utcNow));

            if (areUsesInvalid)
            {
                // The earliest slot date gives the shortest wait. For example, with slots at 11:00
                // and 12:00 and the time now 10:30, the wait is 30 minutes.
                var firstDate = usesToEval.Min(o => o.Item1) ?? DateTime.UtcNow;
                var difToValidate = firstDate - utcNow;

                serverResp.SetCode(true, 200, $"User cannot repeat achievement. Necessary {difToValidate.GetReadableTime(this.Settings.CalendarId)} to do this achievement.");
            }

            return serverResp;
        }


        #region Basic Generic Functions
        /// <summary>
        /// Runs the same slot calculation as UserCanReAch, then filters the requested fields down
        /// to those whose usable slots fall below the item's LimitPeriod.
        /// </summary>
        private async Task<ICollection<CoreItemHistoryModel>> UserCanReachAchievements(int achId, ICollection<string> fields)
        {
            // Only one or two field names are accepted; any other count returns an empty list.
            if (fields == null || fields.Count == 0 || fields.Count > 2)
                return new List<CoreItemHistoryModel>();

            var query = from b in this.dbContext.CORAchievementItem
                        where
                        b.RefAchievementId == achId
                        && b.RefEntityId == CoreEntityIdEnumModel.Achievement
                        && b.UserCreate == Username
                        && b.RefUserId == this.Settings.UserId
                        select b;

            var items = await query
                .Where(o => o.Type == ItemTypeEnumModel.Status)
                .OrderByDescending(o => o.ReferenceId)
                .ThenBy(o => o.ItemCreate)
                .ToListAsync();

            var lastReference = items.FirstOrDefault()?.ReferenceId ?? short.MinValue;

            var staItemData = items.Where(o => o.ReferenceId == lastReference)
                .Select(o => new StaItemModel(o)).ToList();

            var currentStatus = staItemData.FirstOrDefault(o => o.IsActiveStatus);

            // With no active status at the latest reference, no field qualifies.
            if (currentStatus == null)
                return new List<CoreItemHistoryModel>();

            var pastTriggersExecuted = await this.dbContext.CORAchHistory
                .Include(o => o.COREvent)
                .Include(o => o.AchTrigger)
                .Where(o => o.RefRegistryId == currentStatus.ReferenceId
                        && o.RefEntityId == CoreEntityIdEnumModel.Achievement
                        && o.AchievementId == achId
                        && (o.COREvent.RefAchIdOnSuccess.HasValue || o.COREvent.RefAchIdOnFail.HasValue))
                .ToListAsync();

            var futureTriggers = staItemData.Where(o => o.Model.LimitCount != 0).Select(o => o.Model.LimitCount).ToList();

            var completedUses = pastTriggersExecuted
                .Where(o => o.COREvent.RefAchIdOnSuccess == achId)
                .Select(o => o.Last.Value)
                .ToList();

            var approveAch = await this.dbContext.AchApprove
                .Where(o => o.UserCreate == Username &&
                            o.RefAchievementId == achId &&
                            o.AchievementReferenceId == lastReference).ToListAsync();

            var beingApproved = approveAch
                .Where(o => o.ApproveStatus == ApprovalStatusModel.Pending)
                .Select(o => o.ExpireDate ?? DateTime.UtcNow)
                .ToList();

            foreach (var dt in beingApproved)
            {
                completedUses.Add(dt);
            }

            // This cutoff comes from the first approval record's reference creation time, or the
            // current time when there are no approvals; slots are compared against it below.
            var completedUsesUtc = approveAch.FirstOrDefault()?.AchievementReferenceCreate ?? DateTime.UtcNow;

            var usesToEval = new List<Tuple<DateTime?, bool>>();
            foreach (var trigger in futureTriggers)
            {
                if (trigger == 0)
                {
                    usesToEval.Add(new Tuple<DateTime?, bool>((DateTime?)null, true));
                    continue;
                }

                if (completedUses.Count == 0)
                {
                    usesToEval.Add(new Tuple<DateTime?, bool>((DateTime?)null, true));
                    continue;
                }

                var uses = completedUses.FirstOrDefault();

                var validationDate = uses.AddSeconds(trigger);

                usesToEval.Add(new Tuple<DateTime?, bool>(validationDate, false));
                completedUses.RemoveAt(0);
            }


            var result = new List<CoreItemHistoryModel>();
            foreach (var f in fields)
            {
                CoreItemHistoryModel toEval = null;

                short? toEvalId = null;

                // "Status" uses the active status model itself. Any other field name is mapped by
                // reflection to a property named with an Id suffix, so "Type" reads "TypeId".
                switch (f)
                {
                    case "Status":
                        toEval = staItemData.First(o => o.IsActiveStatus).Model;
                        toEvalId = toEval.ProfileStatusId;
                        break;
                    default:
                        {
                            var entityPropName = $"{f}Id";
                            var progressDynValue = currentStatus.Model.GetType().GetProperty(entityPropName);

                            var intValue = short.MinValue;

                            if (progressDynValue != null)
                            {
                                // A value that does not parse as a short skips the field, because
                                // toEval stays null.
                                if (short.TryParse(progressDynValue.GetValue(currentStatus.Model).ToString(), out intValue))
                                {
                                    var itemType = f.GetEnumName<ItemTypeEnumModel>();
                                    var achItem = this.dbContext.CORAchievementItem.FirstOrDefault(o => o.RefAchievementId == achId && o.Type == itemType
                                        && o.RefEntityId == CoreEntityIdEnumModel.Achievement
                                        && o.UserCreate == Username
                                        && o.RefUserId == this.Settings.UserId
                                        && o.ReferenceId == lastReference);

                                    // This break leaves the switch with toEval still null, so the
                                    // field is skipped below.
                                    if (achItem == null)
                                        break;

                                    toEval = achItem.GetHistory();

                                    var itemDynValue = achItem.GetType().GetProperty(entityPropName);
                                    // A value that fails to parse leaves the id null, which also
                                    // skips the field.
                                    toEvalId = short.TryParse(itemDynValue.GetValue(achItem).ToString(), out intValue) ? intValue : null;
                                }
                            }
                        }
                        break;
                }


                // Fields are kept only when both a history model and its id were resolved.
                if (toEval == null || toEvalId == null)
                    continue;

                // This counts slots that are free or that free up within one minute after the
                // cutoff. For example, with a LimitPeriod of 3 and 2 such slots, the field is
                // added.
                var usesPerEvalId = usesToEval.Where(o => o.Item2 || (o.Item1 != null && o.Item1.Value <= completedUsesUtc.AddMinutes(1))).Count();
                if (usesPerEvalId < toEval.LimitPeriod)
                {
                    result.Add(toEval);
                }
            }

            return result;
        }
        #endregion
    }
}
