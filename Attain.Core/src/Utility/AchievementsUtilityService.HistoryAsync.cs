/*
 * Produces the same kind of achievement change history as the synchronous version, awaiting its
 * database reads. It gathers items from the achievement's own history rows, ordered by ModifiedAt,
 * and from the owner-role link history, in both cases passing each row with its predecessor to a
 * ToModel mapping. The combined list is filled in and sorted by ChangedAt. An approval pass then
 * runs only when some owner has a parent link. That pass feeds agreement data, recorded approvals
 * and the owners' live dates into ProcessHistoryItemApproval and then adjusts which items still
 * require approval.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Core.Utility;
public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
{
    public async Task<ICollection<CoreItemHistoryModel>?> GetAchHistoryAsync(int achId, ICollection<string>? fields = null)
    {
        if (fields == null)
        {
            fields = new List<string>(HistoryFields);
        }
        // Field names are lowercased, and HistoryFields is used when none are given.
        fields = fields.Select(x => x.ToLower()).ToList();

        var history = new List<CoreItemHistoryModel>();

        var statuses = await Db.Set<REFStatus>().Where(x => x.Subject.InternalRef == "ach").Select(x => new StaItemModel { Id = x.Id, Title = x.Title }).ToListAsync();
        var types = await Db.Set<REFType>().Where(x => x.Subject.InternalRef == "ach").Select(x => new TypItemModel { Id = x.Id, Title = x.Title }).ToListAsync();

        #region CORAchHistory
        CORAchHistory? previous = null;
        // Unlike the synchronous path, versions are ordered by ModifiedAt rather than Version.
        // That order decides which row becomes previous for the next ToModel call.
        var achs = await Db.Set<CORAchHistory>().Where(a => a.Hidden == false && a.Id == achId).OrderBy(a => a.ModifiedAt).ToListAsync();
        foreach (var ach in achs)
        {
            var items = ach.ToModel(previous, statuses, types, id => E2M.GetIndNameByAccId(Db, id), fields);
            if (items != null) history.AddRange(items);
            previous = ach;
        }
        #endregion


        #region CORAchToHistoryInd
        // If no owner role exists, the id falls back to 0. The link history and owner queries then
        // filter on RoleId 0.
        int ownerRoleId = (await Db.Set<SECRole>().FirstOrDefaultAsync(r => r.Mask == Role.Owner))?.Id ?? 0;
        var indHistories = await Db.Set<CORAchToIndHistory>().Where(h => h.Hidden == false && h.AchId == achId && h.RoleId == ownerRoleId).OrderBy(h => h.Id).ThenBy(h => h.Version).ToListAsync();
        // The individual ids come from the in-memory indHistories list and are sent as a Contains
        // filter. The result maps each id to its GetIndTitle text for the link mapping.
        var inds = await Db.Set<CORInd>().Where(i => indHistories.Select(h => h.IndId).Contains(i.Id)).ToDictionaryAsync(i => i.Id, i => i.GetIndTitle());
        var modifiedByAccIds = indHistories.Select(h => h.ModifiedBy).Distinct().ToList();
        var accs = await Db.Set<CORAccount>().Include(x => x.Ind).Where(a => modifiedByAccIds.Contains(a.Id)).ToDictionaryAsync(a => a.Id, a => a.IndId.HasValue switch { true => a.Ind.GetIndTitle(), _ => a.Login });
        var accIdsNotFound = modifiedByAccIds.Except(accs.Select(x => x.Key)).ToList();
        // Any modifier account id with no matching account is mapped to "Unknown", so every
        // ModifiedBy in the link history has a name.
        accs = accs.Concat(accIdsNotFound.Select(x => new KeyValuePair<int, string>(x, "Unknown"))).ToDictionary(x => x.Key, y => y.Value);

        CORAchToIndHistory? prevItem = null;
        foreach (var item in indHistories)
        {
            var ih = item.ToModel(prevItem, inds, accs);
            if (ih != null) history.AddRange(ih);
            prevItem = item;
        }
        #endregion

        ComplementMissingCreateValues(history, fields);
        history = history.OrderBy(x => x.ChangedAt).ToList();

        #region ProcessHistoryItemApproval

        var historyTriggers = Db.Set<REFSetting>().GetApproveTriggers();

        #region define approve time
        var agreements = await Db.Set<CORAchHistory>()
                    .Where(x => x.Id == achId && x.AgreeCount > 0)
                    .ToListAsync();

        // Grouping happens in memory after the fetch. For each AgreeCount value, the earliest
        // version by ModifiedAt is kept, copied with only AgreeCount, ModifiedAt and ModifiedBy.
        var approvedAchs = agreements
                .GroupBy(x => x.AgreeCount)
                .Select(g => g.OrderBy(e => e.ModifiedAt).First())
                .Select(x => new CORAchHistory
                {
                    AgreeCount = x.AgreeCount,
                    ModifiedAt = x.ModifiedAt,
                    ModifiedBy = x.ModifiedBy,
                }).ToList();

        var agreeTimes = await Db.Set<CORAchHistory>()
            .Where(x => x.Id == achId && x.Agree == true)
            .OrderBy(x => x.ModifiedAt)
            .Select(x => x.ModifiedAt)
            .ToListAsync();

        var approves = await Db.Set<AchApprove>()
            .Where(x => x.AchId == achId)
            .ToListAsync();

        var owners = await Db.Set<CORAchToInd>()
            .Where(x => x.AchId == achId && x.RoleId == ownerRoleId)
            .Select(x => x.IndId)
            .ToListAsync();

        // True when any owner appears as ChildId in CORIndToInd. Only then are approvals processed
        // at all.
        var ownersHaveParent = await Db.Set<CORIndToInd>().CountAsync(x => owners.Contains(x.ChildId)) > 0;

        var ownerLiveDates = await Db.Set<CORAccount>()
            .Include(x => x.Ind)
            .Where(x => x.IndId.HasValue && owners.Contains(x.IndId!.Value))
            .Where(x => x.Active)
            .Select(x => new { x.LiveDate, x.LiveDateRequiresApproval })
            .ToListAsync();

        var liveDates = ownerLiveDates?.OrderBy(x => x.LiveDate).Select(x => x.LiveDate).ToList();

        var ownersHaveAccount = await Db.Set<CORAccount>().AnyAsync(x => x.IndId.HasValue && owners.Contains(x.IndId!.Value));

        // The limit is MinValue when no owner has any account. It is 9999-12-31 when owner
        // accounts exist but no active one has a LiveDate. Otherwise it is the earliest active
        // LiveDate.
        var liveDateLimit = ownersHaveAccount switch { true => liveDates?.FirstOrDefault(x => x.HasValue) ?? new DateTime(9999, 12, 31), _ => DateTime.MinValue };
        var liveDateRequiresApproval = ownerLiveDates?.Any(x => x.LiveDateRequiresApproval) ?? false;
        #endregion

        if (ownersHaveParent)
        {
            // Each item is passed to ProcessHistoryItemApproval along with the agreement data, the
            // recorded approvals and the triggers. The loop that follows then relies on the
            // RequiresApproval and ApprovedBy values set on the item.
            foreach (var historyItem in history)
            {
                E2M.ProcessHistoryItemApproval(
                    db: Db,
                    ciModel: historyItem,
                    explicitApproveHistory: approvedAchs,
                    allApprovedHistory: agreeTimes,
                    approvals: approves,
                    approveTriggers: historyTriggers,
                    value: historyItem.NewValueId,
                    getName: id => E2M.GetIndNameByAccId(Db, id)
                    );
            }

            #region ApproveAtLiveDateIfExists
            for (int i = 0; i < history.Count; i++)
            {
                if (history[i].RequiresApproval == true && history[i].ApprovedBy == 0)
                {
                    // An unapproved item is cleared when an earlier, approved item for the same
                    // field carries the same NewValue. For example, if "Draft" was approved once
                    // and the field is later set back to "Draft", the later change needs no
                    // approval. continue skips the recorded-approval lookup but also the live-date
                    // check for this item.
                    if (history.Where(x => x.ApprovedBy != 0 && x.FieldName == history[i].FieldName && x.ChangedAt < history[i].ChangedAt && x.NewValue == history[i].NewValue).Count() > 0)
                    {
                        history[i].RequiresApproval = false;
                        continue;
                    }

                    var historyVersion = history[i].Version;
                    var fieldName = history[i].FieldName;
                    var approved = await Db.Set<AchApprove>().Where(x => x.FieldName == fieldName && x.AchId == achId && x.AchHistoryVersion == historyVersion).FirstOrDefaultAsync();

                    if (approved != null)
                    {
                        // Only a NotApproved record is copied onto the item, which then stays
                        // flagged with that status, time and approver.
                        if (new[] { ApproveStatus.NotApproved } /* Archived, Cancelled have no ApproveStatus here */.Contains(approved.ApproveStatus))
                        {
                            history[i].RequiresApproval = true;
                            history[i].Approve = approved.ApproveStatus;
                            history[i].ApprovedAt = approved.ModifiedAt;
                            history[i].ApprovedBy = approved.ModifiedBy;
                            history[i].NameApprovedBy = E2M.GetIndNameByAccId(Db, approved.ModifiedBy);
                        }
                    }
                }

                if (Db.Set<REFSetting>().GetSetting<bool>(x => x.IgnoreAccountLiveDates) == false)
                {
                    if (history[i].RequiresApproval == true)
                    {
                        // A live-date limit in the future clears the flag. A past limit clears
                        // only unapproved items changed before it, and only when no owner account
                        // requires live-date approval.
                        if (liveDateLimit > DateTime.UtcNow)
                        {
                            history[i].RequiresApproval = false;
                        }
                        else
                        {
                            if (liveDateRequiresApproval == false && history[i].ApprovedBy == 0 && history[i].ChangedAt < liveDateLimit)
                            {
                                history[i].RequiresApproval = false;
                            }
                        }
                    }
                }
            }
            #endregion
        }
        #endregion

        return history.ToList();
    }
}
