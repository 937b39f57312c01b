/*
 * Shared helpers for the summary e-mail builder: one turns a list of achievement ids into display
 * models, and one decides whether an item's pending-agreement flag is kept.
 * ProcessOneDegreeAchievements returns its two lists through out parameters, and
 * AchSummaryNewTemplate calls it once for each one-degree section. CalculatePendingAgreement is
 * called per item with one dictionary owned by the caller, which caches whether each owner has a
 * parent individual, so the count query runs at most once per owner per e-mail.
 */
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Services;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using Attain.Contract.Enums;

namespace Attain.Core.Utility
{
    public partial class AchSummaryUtilityService : UtilityService, IAchSummaryUtilityService
    {
        #region Helpers

        private void ProcessOneDegreeAchievements(
            int recipientId,
            ICollection<int> recipientAchIds,
            ICollection<int> recipientDirectReportIds,
            List<int> sectionAchIds,
            out List<AchItemLinkedModel> achievements,
            out List<CORAchToAchIndicator> indicators)
        {
            // Achievements are materialized before projection because ToItemModel takes the
            // context and runs in memory; the result is ordered by status order.
            var achievementsQ = Db.Set<CORAch>()
                .Include(x => x.Status)
                .Where(x => sectionAchIds.Contains(x.Id));
            achievements = achievementsQ.ToList().Select(x => new AchItemLinkedModel(x.ToItemModel(Db, false)))
                .OrderBy(x => x.Status.Order).ToList();

            // Only primary-role links are kept; the individual, its status and the status subject
            // are loaded eagerly so the in-memory projection below has them.
            var indFromAchQ = Db.Set<CORAchToInd>()
                .Include(x => x.Role)
                .Include(x => x.Ind)
                .ThenInclude(x => x.Status)
                .ThenInclude(x => x.Subject)
                .Where(x => sectionAchIds.Contains(x.AchId) && x.Role.Primary);
            var primaryInds = indFromAchQ.ToList();
            foreach (var item in achievements)
            {
                item.PrimaryInds = primaryInds.Where(x => x.AchId == item.Id).Select(x => x.Ind.ToItemWithColor()).ToList();
            }
            // Drops items the recipient owns alone and keeps shared ones: owners {recipient} is
            // removed, while {recipient, 7} and {7} both stay.
            achievements = achievements.Where(x => !x.OwnerIndIds.Contains(recipientId) || x.OwnerIndIds.Count > 1).ToList();

            indicators = Db.Set<CORAchToAchIndicator>()
                    .Include(x => x.Indicator)
                    .Include(x => x.Indicator.Status)
                    .Where(x => sectionAchIds.Contains(x.AchId)).ToList();

            // Both relation directions are fetched once and then filtered per item in memory: rows
            // where a section item is the child give its parents, and rows where it is the parent
            // give its children.
            var allParentToChildRelations = Db.Set<CORAchToAch>().Where(x => sectionAchIds.Contains(x.ChildId)).ToList();
            var allChildToParentRelations = Db.Set<CORAchToAch>().Where(x => sectionAchIds.Contains(x.ParentId)).ToList();

            foreach (var ach in achievements)
            {

                var parents = allParentToChildRelations.Where(x => x.ChildId == ach.Id)
                                                       .Select(x => x.ParentId).ToList();
                // With at least one parent, the label is "This Supports You" if any parent is one
                // of the recipient's achievements, otherwise it is reset to empty.
                if (parents.Count > 0)
                {
                    ach.LinkType = recipientAchIds.Any(x => parents.Contains(x))
                                ? "This Supports You"
                                : "";
                }

                // Checked only when no label was set, so "This Supports You" wins when both
                // directions hold; one of the recipient's achievements being a child of this item
                // gives the reverse label.
                if (string.IsNullOrEmpty(ach.LinkType) && allChildToParentRelations.FirstOrDefault(x => x.ParentId == ach.Id && recipientAchIds.Contains(x.ChildId)) != null)
                {
                    ach.LinkType = "You Support This";
                }
            }
        }

        /// <summary>
        /// Pending survives only when at least one owner has a parent individual, and HideApproval
        /// clears it in every case.
        /// </summary>
        private void CalculatePendingAgreement(
            AchItemModel achItem,
            ref Dictionary<int, bool> indHasParentDict)
        {
            //User's sign will be shown in case of the one of user's owner node has a parent
            var hasOwnerNodeParentNode = false;
            // The loop stops at the first owner found with a parent; an item with no owners leaves
            // the flag false, so Pending becomes false.
            foreach (var ownerId in achItem.OwnerIndIds)
            {
                if (indHasParentDict.ContainsKey(ownerId))
                {
                    hasOwnerNodeParentNode = indHasParentDict[ownerId];
                }
                else
                {
                    // Cache miss: whether the owner appears as a child in any individual relation
                    // is counted once and stored for later items.
                    var hasParent = Db.Set<CORIndToInd>().Count(x => x.ChildId == ownerId) > 0;
                    hasOwnerNodeParentNode = hasParent;
                    indHasParentDict.Add(ownerId, hasParent);
                }

                if (hasOwnerNodeParentNode)
                {
                    break;
                }
            }
            achItem.Agreement.Pending = achItem.Agreement.Pending && hasOwnerNodeParentNode;

            if (achItem.Agreement.HideApproval)
            {
                achItem.Agreement.Pending = false;
            }
        }
        #endregion
    }
}
