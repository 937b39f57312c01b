/*
 * Builds a SecuritySettingsModel of permission flags for the current account on an
 * achievement-related item or an individual. For ach, note, indicator and deliverable items it
 * resolves the related achievement ids. It then loads each achievement's individual links together
 * with the current individual's inheritance rows, and grants flags from link types,
 * HasAccessToAchievement and degree-1 relationships. For ind items it grants editing from a
 * feature check and attachment visibility from identity or an inheritance row; any other type
 * returns the model untouched.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Core.Utility
{
    public partial class SecurityUtilityService : UtilityService, ISecurityUtilityService
    {
        public async Task<SecuritySettingsModel> GetOID(string type, int id)
        {
            // First evaluate security. Only users who can view achievements.
            SecuritySettingsModel res = new();

            var aca = AccountContext.Current;
            int indId = aca.IndividualId;
            // Link type ids matched against CORAchToInd.LinkTypeId: the current individual holding
            // 8 or 9 gets full rights, 7 marks a contributor.
            int[] linkTypesOwner = new[] { 8, 9 };
            int[] linkTypesContributor = new[] { 7 };

            if (type == "ach" || type == "note" || type == "indicator" || type == "deliverable")
            {
                /* List of achievement IDs for the notes and attachments */
                List<int> achIds = new();

                // An ach id is used as is, while a note, indicator or deliverable maps to every
                // achievement linked to it, so a note linked to achievements 10 and 11 yields [10,
                // 11] and an unlinked one yields an empty list.
                if (type == "ach")
                    achIds.Add(id);
                else if (type == "note")
                    achIds.AddRange(await Db.Set<CORAchToNote>().Where(x => x.NoteId == id).Select(x => x.AchId).ToListAsync());
                else if (type == "indicator")
                    achIds.AddRange(await Db.Set<CORAchToAchIndicator>().Where(x => x.IndicatorId == id).Select(x => x.AchId).ToListAsync());
                else if (type == "deliverable")
                    achIds.AddRange(await Db.Set<CORAchToAchDeliverable>().Where(x => x.DeliverableId == id).Select(x => x.AchId).ToListAsync());

                // The inner join gives one row per individual linked to each achievement, so
                // a2iExplicit is always set; the left join adds the inheritance row from the
                // current individual (Ind1Id) to that linked individual (Ind2Id), or null when
                // none exists.
                var accessibleAchs =
                    from ach in Db.Set<CORAch>().Where(x => achIds.Contains(x.Id))
                    join a2iExplicit in Db.Set<CORAchToInd>() on new { A = ach.Id } equals new { A = a2iExplicit.AchId }
                    join i2iRelationship in Db.Set<CORIndToIndInheritance>()
                        on new { A = a2iExplicit.IndId, B = indId } equals new { A = i2iRelationship.Ind2Id, B = i2iRelationship.Ind1Id } into i2iRelationships
                    from i2iRelationship in i2iRelationships.DefaultIfEmpty()
                    select new
                    {
                        ach,
                        a2iExplicit,
                        i2iRelationship
                    };

                var anyAccessibleAchs = await accessibleAchs.ToListAsync();

                // For example, row (AchId 10, IndId 3, LinkTypeId 8) with indId 3 grants the five
                // flags below; a null LinkTypeId is excluded before the cast.
                if (anyAccessibleAchs.Any(x => (int?)x.a2iExplicit.IndId == indId && x.a2iExplicit.LinkTypeId != null && linkTypesOwner.Contains((int)x.a2iExplicit.LinkTypeId)))
                {
                    res.CanAddNotes = true;
                    res.CanEditAchievement = true;
                    res.CanLinkAchToAch = true;
                    res.CanEditSecurity = true;
                    res.CanViewAchievement = true;
                }
                else if (HasAccessToAchievement(achIds.ToArray()))
                {
                    // Without an owner link, view and linking follow HasAccessToAchievement, which
                    // is true for administrators and otherwise counts hierarchy access rows for
                    // these ids.
                    res.CanViewAchievement = true;
                    res.CanLinkAchToAch = true;

                    // If there is some relationship to any of these achs:                
                    bool containsDirectLink = anyAccessibleAchs.Any(x =>
                        x.a2iExplicit != null &&
                        x.i2iRelationship != null &&
                        x.i2iRelationship.Direction == Attain.Contract.Enums.Direction.Below &&
                        x.i2iRelationship.Degree == 1);
                    bool isContributor = anyAccessibleAchs.Any(x =>
                        (int?)x.a2iExplicit.IndId == indId &&
                        x.a2iExplicit.LinkTypeId != null &&
                        linkTypesContributor.Contains((int)x.a2iExplicit.LinkTypeId));
                    // A degree-1 Below relationship and a contributor link are checked
                    // independently and only ever add flags, so both may apply.
                    if (containsDirectLink)
                    {
                        res.CanLinkAchToAch = true;
                        res.CanLinkOtherAchUpToThisAch = true;
                    }
                    if (isContributor)
                    {
                        res.CanLinkAchToAch = true;
                        res.CanLinkOtherAchUpToThisAch = true;
                        res.CanAddNotes = true;
                    }
                }
            }
            else if (type == "ind")
            {
                if (AccountContext.Service.HasFeature((int)Attain.Contract.Enums.FeatureType.IndividualEdit))
                    res.CanEditIndividual = true;

                // Look up inheritance
                bool isSharedAccount = Db.Set<REFSetting>().GetSetting<bool>(x => x.NoProxyAccessToIndAttachments);
                // With NoProxyAccessToIndAttachments on and a proxy account, attachments are
                // checked as the underlying non-proxy individual.
                int originalIndId = isSharedAccount && aca.IsProxy ? aca.NonProxyAccount.IndividualId : indId;

                // This individual instantly
                // Or is a root created by this individual
                // Check for Viewing Individual Documents
                bool indRoot = originalIndId == id | await (from rel in Db.Set<CORIndToIndInheritance>()
                                                            where rel.Ind1Id == originalIndId && rel.Ind2Id == id && rel.Direction == Attain.Contract.Enums.Direction.Above
                                                            select rel).CountAsync() > 0; /* We're not caring for degree at the moment */

                // Own record, or an Above inheritance row of any degree to id; the single |
                // evaluates both sides, so the count query always runs.
                if (indRoot)
                    res.CanSeeIndAttachments = true;
            }

            return res;
        }
    }
}
