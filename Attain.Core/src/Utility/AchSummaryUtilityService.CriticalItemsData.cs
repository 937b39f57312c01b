/*
 * Supplies shared data for the summary emails: the fiscal-year range read from settings, and the
 * counts, summary lines and critical achievement lists behind the critical-items template.
 * GetCriticalItemsData works from the ids of achievements on which the person, or any open direct
 * report, holds a primary role. It runs separate synchronous queries through Db and returns four
 * lists as a tuple, which AchSummaryCriticalItems renders.
 */
using Attain.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Misc;

namespace Attain.Core.Utility
{
    public partial class AchSummaryUtilityService : UtilityService, IAchSummaryUtilityService
    {
        /// <summary>
        /// The default start and end settings are read as strings and joined with a hyphen for
        /// Utils.GetFiscalYearRange. The first and second elements of the result become the start
        /// and end.
        /// </summary>
        private (DateTime sDate, DateTime eDate) GetFiscalYearRange()
        {
            var defaultStartDate = Db.Set<REFSetting>().GetSetting<string>(x => x.AchStartDateDefault);
            var defaultEndDate = Db.Set<REFSetting>().GetSetting<string>(x => x.AchEndDateDefault);
            var range = Utils.GetFiscalYearRange($"{defaultStartDate}-{defaultEndDate}");
            return (sDate: range[0], eDate: range[1]);
        }

        /// <summary>
        /// Returns, in order, the person's summary lines, the direct-report lines, the person's
        /// critical achievements and the direct reports' critical achievements. In each summary
        /// pair the key is the count, or null for a message-only line.
        /// </summary>
        private (List<KeyValuePair<string?, string>>, List<KeyValuePair<string?, string>>, List<AchItemModel>, List<AchItemModel>) GetCriticalItemsData(int indId, IQueryable<CORAch> thisFyAch)
        {
            var achIds = Db.Set<CORAchToInd>().Include(x => x.Role).Where(x => x.IndId == indId && x.Role.Primary)
                .Select(x => x.AchId).ToList();
            // InternalRef "3" is counted as Critical and "2" as Warning, matching the labels
            // below.
            var criticalsCount = Db.Set<CORAch>().Count(x => achIds.Contains(x.Id) && x.Status.InternalRef == "3");
            var warningCount = Db.Set<CORAch>().Count(x => achIds.Contains(x.Id) && x.Status.InternalRef == "2");
            // Overdue means the achievement is open and its end date is before today's UTC date,
            // so one ending today does not count.
            var overduesCount = Db.Set<CORAch>().Count(x =>
                achIds.Contains(x.Id) && x.Status.Open && x.EndDate.HasValue && x.EndDate.Value.Date < DateTime.UtcNow.Date);
            // totalAchCount only decides whether the "no open achievements" line is added.
            var totalAchCount = Db.Set<CORAch>().Count(x => achIds.Contains(x.Id) && x.Status.Open);
            // Direct reports are children linked with RoleId 5 whose own status is open.
            var dirRepIds = Db.Set<CORIndToInd>().Include(x => x.Child).ThenInclude(x => x.Status)
                .Where(x => x.ParentId == indId && x.RoleId == 5 && x.Child.Status.Open == true).Select(x => x.ChildId)
                .ToList();
            var dirRepAchIds = Db.Set<CORAchToInd>().Include(x => x.Role).Where(x => dirRepIds.Contains(x.IndId) && x.Role.Primary)
                .Select(x => x.AchId).ToList();
            // Counts direct-report achievements overlapping the fiscal year whose Agree flag is
            // false.
            var forApprovalCount = thisFyAch.Count(x => dirRepAchIds.Contains(x.Id) && x.Agree == false);
            var dirRepCriticalsCount = Db.Set<CORAch>().Count(x => dirRepAchIds.Contains(x.Id) && x.Status.InternalRef == "3");
            var dirRepWarningCount = Db.Set<CORAch>().Count(x => dirRepAchIds.Contains(x.Id) && x.Status.InternalRef == "2");
            var dirRepOverduesCount = Db.Set<CORAch>().Count(x =>
                dirRepAchIds.Contains(x.Id) && x.Status.Open && x.EndDate.HasValue && x.EndDate.Value.Date < DateTime.UtcNow.Date);
            var noAchIndList = new List<string>();
            // Runs one count query per direct report, and a report whose individual row is missing
            // is skipped.
            foreach (var dirRepId in dirRepIds)
            {
                var hasAch = Db.Set<CORAchToInd>().Include(x => x.Role).Include(x => x.Ach).ThenInclude(x => x.Status)
                    .Where(x => x.IndId == dirRepId && x.Role.Primary == true && x.Ach.Status.Open == true).Count() > 0;
                if (!hasAch)
                {
                    var ind = Db.Set<CORInd>().Include(x => x.Status).FirstOrDefault(x => x.Id == dirRepId);
                    if(ind != null)
                        noAchIndList.Add(ind.GetIndTitle());
                }
            }

            #region goals
            // Critical achievements are matched on status alone, with no open or fiscal-year
            // filter. They are loaded first and then converted in memory with ToItemModel.
            var criticalGoals = Db.Set<CORAch>().Include(x => x.Status).Where(x => achIds.Contains(x.Id) && x.Status.InternalRef == "3").ToList().Select(x => x.ToItemModel(Db)).ToList();
            // Loads the primary links for all of the person's achievements, not only the critical
            // ones, and matches them to items in memory. An item with no link gets an empty list.
            var furtherGoalInfoCriticals = Db.Set<CORAchToInd>().Include(x => x.Role).Include(x => x.Ind).ThenInclude(x => x.Status)
                .ThenInclude(x => x.Subject).Where(x => achIds.Contains(x.AchId) && x.Role.Primary).ToList();
            foreach (var item in criticalGoals)
            {
                var indInfo = furtherGoalInfoCriticals.Where(x => x.AchId == item.Id);
                item.PrimaryInds = indInfo.Select(x => x.Ind.ToItemWithColor()).ToList();
            }
            // The direct reports' critical achievements are found and given their primary
            // individuals the same way.
            var criticalAchGoalsDirRep = Db.Set<CORAch>().Include(x => x.Status).Where(x => dirRepAchIds.Contains(x.Id) && x.Status.InternalRef == "3").ToList().Select(x => x.ToItemModel(Db)).ToList();
            var furtherGoalInfoCriticalDirRep = Db.Set<CORAchToInd>().Include(x => x.Role).Include(x => x.Ind).ThenInclude(x => x.Status)
                .ThenInclude(x => x.Subject).Where(x => dirRepAchIds.Contains(x.AchId) && x.Role.Primary).ToList();
            foreach (var item in criticalAchGoalsDirRep)
            {
                var indInfo = furtherGoalInfoCriticalDirRep.Where(x => x.AchId == item.Id);
                item.PrimaryInds = indInfo.Select(x => x.Ind.ToItemWithColor()).ToList();
            }
            #endregion

            // Lines are added only for non-zero counts, in the fixed order critical, warning,
            // overdue.
            var countsList = new List<KeyValuePair<string?, string>>();
            if (criticalsCount > 0)
                countsList.Add(new KeyValuePair<string?, string>(criticalsCount.ToString(), "Achievements Critical"));
            if (warningCount > 0)
                countsList.Add(new KeyValuePair<string?, string>(warningCount.ToString(), "Achievements Warning"));
            if (overduesCount > 0)
                countsList.Add(new KeyValuePair<string?, string>(overduesCount.ToString(), "Achievements Overdue"));
            // The null key marks a message line with no count. Because it is added only when
            // nothing is open, countsList can be empty.
            if (totalAchCount == 0)
                countsList.Add(new KeyValuePair<string?, string>(null, "You have no open achievements"));
            var actionsForDirRep = new List<KeyValuePair<string?, string>>();
            if (dirRepCriticalsCount > 0)
                actionsForDirRep.Add(
                    new KeyValuePair<string?, string>(dirRepCriticalsCount.ToString(), "Achievements Critical"));
            if(dirRepWarningCount > 0)
                actionsForDirRep.Add(
                    new KeyValuePair<string?, string>(dirRepWarningCount.ToString(), "Achievements Warning"));
            if(dirRepOverduesCount > 0)
                actionsForDirRep.Add(
                    new KeyValuePair<string?, string>(dirRepOverduesCount.ToString(), "Achievements Overdue"));
            if(forApprovalCount > 0)
                actionsForDirRep.Add(
                    new KeyValuePair<string?, string>(forApprovalCount.ToString(), "Achievements require your Approval"));
            // These count-less lines, one per direct report without an open primary achievement,
            // come after the count lines.
            noAchIndList.ForEach(x =>
            {
                actionsForDirRep.Add(new KeyValuePair<string?, string>(null, $"{x} has no open achievements"));
            });
            return (countsList, actionsForDirRep, criticalGoals, criticalAchGoalsDirRep);
        }
    }
}
