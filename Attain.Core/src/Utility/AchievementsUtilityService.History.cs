/*
 * Builds the visible change history of one achievement from two sources: its own versioned history
 * rows and the history of its owner-role individual links. Each source is walked in order, and
 * every row is handed to a mapping helper together with the row before it. The combined items are
 * filled in, sorted by change time and, only when some owner is a child in an
 * individual-to-individual link, run through an approval pass. That pass uses the agreement
 * versions, the recorded approvals and the owner accounts' live dates to decide which items still
 * show as requiring approval.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Attain.Core.Utility
{
    public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
    {
        public ICollection<CoreItemHistoryModel> GetAchHistory(int achId, ICollection<string> fields = null)
        {
            if (fields == null)
            {
                // With no field list given, the full HistoryFields set is used. The names are
                // lowercased before being passed on.
                fields = new List<string>(HistoryFields);
            }
            // Make all lowercase
            fields = fields.Select(x => x.ToLower()).ToList();
            var history = new List<CoreItemHistoryModel>();
            // Get references
            var status = Db.Set<REFStatus>().Include(t => t.Subject).Where(x => x.Subject.InternalRef == "ach")
                .Select(x => new StaItemModel() { Id = x.Id, Title = x.Title })
                .ToList();
            var type = Db.Set<REFType>().Include(t => t.Subject).Where(x => x.Subject.InternalRef == "ach")
                .Select(x => new TypItemModel() { Id = x.Id, Title = x.Title })
                .ToList();
            CORAchHistory? prevItem = null;
            // Versions are processed in ascending Version order, and each is passed with its
            // predecessor; the first gets null. prevItem must be updated after each row for the
            // next call to receive the right predecessor.
            foreach (var achHistory in Db.Set<CORAchHistory>().Where(a => !a.Hidden && a.Id == achId).OrderBy(a => a.Version).ToList())
            {
                var values = E2M.AchHistoryToModelCollection(Db, achHistory, prevItem, status, type, modifiedBy => 
                        E2M.GetIndNameByAccId(Db, modifiedBy), fields);
                if (values != null)
                {
                    history.AddRange(values);
                }
                prevItem = achHistory;
            }
            CORAchToIndHistory? prevLinkItem = null;
            // The owner role id is nullable here, and only link histories carrying that role are
            // read.
            var ownerRoleId = Db.Set<SECRole>().FirstOrDefault(r => r.Mask == Role.Owner)?.Id;
            // Inds
            var indHistories = Db.Set<CORAchToIndHistory>().Where(h => !h.Hidden &&
                h.AchId == achId && h.RoleId == ownerRoleId).ToList().OrderBy(h => h.Id).ThenBy(h => h.Version).ToList();

            var indIds = indHistories.Select(h => h.IndId);
            var inds = Db.Set<CORInd>().Where(i => indIds.Contains(i.Id))
                .ToDictionary(i => i.Id, i => i.GetIndTitle());

            // Get the names of all accounts that modified the links; accounts not found are named "Unknown"
            var modifiedByAccIds = indHistories.Select(h => h.ModifiedBy).Distinct().ToList();
            var accounts = Db.Set<CORAccount>().Include(a => a.Ind)
                .Where(a => modifiedByAccIds.Contains(a.Id))
                .ToDictionary(a => a.Id, 
                    a => !a.IndId.HasValue ? a.Login : a.Ind.GetIndTitle());
            // Modifier accounts that no longer exist are added with the name "Unknown", so the
            // dictionary has an entry for every ModifiedBy id in the link history.
            var missingAccIds = modifiedByAccIds.Except(accounts.Select(x => x.Key)).ToList();
            accounts = accounts.Concat(missingAccIds.Select(x => new KeyValuePair<int, string>(x, "Unknown")))
                .ToDictionary(x => x.Key, y => y.Value);

            foreach (var indHistory in indHistories)
            {
                var indValues = E2M.AchToIndExplicitHistoryToModelCollection(indHistory, prevLinkItem, inds, accounts);
                if (indValues != null)
                {
                    history.AddRange(indValues);
                }
                prevLinkItem = indHistory;
            }
            //Fill in null values for created by and hidden column
            ComplementMissingCreateValues(history, fields);
            //Order ascending by changed at
            history = history.OrderBy(x => x.ChangedAt).ToList();
            //See if we must do full record approval
            var approveTriggers = Db.Set<REFSetting>().GetApproveTriggers();
            //to select only one entry when we have empty editions
            var approvedAchs = Db.Set<CORAchHistory>().Where(x => x.Id == achId && x.AgreeCount > 0)
                .ToList().GroupBy(x => x.AgreeCount).Select(g => g.OrderBy(e => e.ModifiedAt).First())
                .Select(x => new CORAchHistory()
                {
                    AgreeCount = x.AgreeCount,
                    ModifiedAt = x.ModifiedAt,
                    ModifiedBy = x.ModifiedBy
                })
                .ToList();
            var approvedAchsDates = Db.Set<CORAchHistory>().Where(x => x.Id == achId && x.Agree).OrderBy(x => x.ModifiedAt).Select(x => x.ModifiedAt).ToList();
            var approves = Db.Set<AchApprove>().Where(x => x.AchId == achId).ToList();

            var ownersIds = Db.Set<CORAchToInd>().Where(h => h.AchId == achId && h.RoleId == ownerRoleId).Select(x => x.IndId).ToList();
            // The approval pass below only runs when at least one owner appears as ChildId in
            // CORIndToInd. Otherwise the history is returned without approval processing.
            var isSection = Db.Set<CORIndToInd>().Count(x => ownersIds.Contains(x.ChildId)) > 0;
            var activeOwnerAccounts = Db.Set<CORAccount>().Where(x => x.IndId.HasValue && ownersIds.Contains(x.IndId.Value)).Where(x => x.Active);
            var liveDateWork = activeOwnerAccounts.Select(x => new { x.LiveDate, x.LiveDateRequiresApproval }).ToList();
            var liveDate = liveDateWork != null ? liveDateWork.OrderBy(x => x.LiveDate).Select(x => x.LiveDate).ToList() : null;
            // The live-date limit is worked out in three cases. With no owner accounts at all it
            // is DateTime.MinValue, so no item is cleared by live date. If owner accounts exist
            // but none active has a LiveDate, it is 9999-12-31, which is later than now, so every
            // flagged item is cleared. Otherwise it is the earliest LiveDate among active owner
            // accounts.
            var liveDateLimit =
                Db.Set<CORAccount>().Any(x => x.IndId.HasValue && ownersIds.Contains(x.IndId.Value)) ? (liveDate?.FirstOrDefault(x => x.HasValue) ?? new DateTime(9999, 12, 31)) :
                    DateTime.MinValue;
            var liveDateRequiresApproval = liveDateWork != null ? liveDateWork.Any(x => x.LiveDateRequiresApproval) : false;
            if (isSection)
            {
                foreach (var historyItem in history)
                {
                    E2M.ProcessHistoryItemApproval(Db, historyItem, approvedAchs, approvedAchsDates, approves, approveTriggers,
                    historyItem.NewValueId, modifiedBy => E2M.GetIndNameByAccId(Db, modifiedBy));
                }
                //Check the history items against recorded approvals and the owners' live dates
                for (var i = 0; i < history.Count; i++)
                {
                    // An item that requires approval and has no approver is cleared when a later
                    // item for the same field does not require approval. Otherwise its recorded
                    // AchApprove for the same field and version is looked up.
                    if (history[i].RequiresApproval && history[i].ApprovedBy == 0)
                    {
                        var nextHistoryItems = history.Where(x => x.FieldName == history[i].FieldName && x.ChangedAt > history[i].ChangedAt && !x.RequiresApproval).ToList().Count();
                        if (nextHistoryItems > 0)
                        {
                            history[i].RequiresApproval = false;
                        }
                        else
                        {
                            var historyVersion = history[i].Version;
                            var fieldName = history[i].FieldName;
                            var item = Db.Set<AchApprove>().FirstOrDefault(x => x.FieldName == fieldName &&
                                x.AchId == achId && x.AchHistoryVersion == historyVersion);
                            if (item is not null)
                            {
                                // Only a NotApproved record copies its status, time and approver
                                // onto the item and keeps the item flagged.
                                if(item.ApproveStatus == ApproveStatus.NotApproved) // the automatic-approval statuses have no ApproveStatus here
                                {
                                    history[i].RequiresApproval = true;
                                    history[i].Approve = item.ApproveStatus;
                                    history[i].ApprovedAt = item.ModifiedAt;
                                    history[i].ApprovedBy = item.ModifiedBy;
                                    history[i].NameApprovedBy = E2M.GetIndNameByAccId(Db, item.ModifiedBy);
                                }
                            }
                        }
                    }
                    // The IgnoreAccountLiveDates setting is read again for each item in the loop.
                    // When it is on, live dates never clear the flag.
                    if (!Db.Set<REFSetting>().GetSetting<bool>(x => x.IgnoreAccountLiveDates))
                    {
                        if (history[i].RequiresApproval)
                        {
                            // For example, if the earliest live date is next month, every flagged
                            // item is cleared. If it was last month and no owner account requires
                            // live-date approval, only unapproved items changed before that date
                            // are cleared.
                            if (liveDateLimit > DateTime.UtcNow)
                            {
                                history[i].RequiresApproval = false;
                            }
                            else if (!liveDateRequiresApproval && history[i].ApprovedBy == 0 && history[i].ChangedAt < liveDateLimit)
                            {
                                history[i].RequiresApproval = false;
                            }
                        }
                    }
                }
            }

            return history.ToList();
        }
    }
}
