/*
 * Builds one link summary for each person id in a batch. The summary holds related people,
 * achievements by role and organisations. Ids are cleaned first, and a result entry is created for
 * every id before any query runs. Read-only queries then fill lists per id, and people and
 * achievement links load only when their account switch is on, while organisations always load.
 * Every query filters on the same id array, so each group key met later is already a result key.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models.Ai;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility;

public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
{
    /// <summary>
    /// Never returns null. An id with no links of a kind keeps a model whose list for that kind is
    /// left unset by this method.
    /// </summary>
    public async Task<IReadOnlyDictionary<int, IndLinksResultModel>> GetIndividualLinksBatchAsync(int[] indIds)
    {
        // Null input becomes empty, ids at or below zero are dropped and duplicates collapse, so
        // [3, 0, 3, -1, 7] becomes [3, 7].
        var ids = (indIds ?? Array.Empty<int>()).Where(id => id > 0).Distinct().ToArray();
        if (ids.Length == 0)
            return new Dictionary<int, IndLinksResultModel>();

        // Both switches are read once per call and copied into every model, so a caller can tell a
        // switched-off feature from an empty list.
        var linkedIndividualsEnabled = AccountContext.Service.HasFeature((int)FeatureType.LinkedIndividualsEnabled);
        var linkedAchievementsEnabled = AccountContext.Service.HasFeature((int)FeatureType.LinkedAchievementsEnabled);

        if (!linkedIndividualsEnabled)
            Log.Warning("Account does not have access to the Linked Individuals feature in IndividualsUtilityService.GetIndividualLinksBatchAsync.");

        if (!linkedAchievementsEnabled)
            Log.Warning("Account does not have access to the Linked Achievements feature in IndividualsUtilityService.GetIndividualLinksBatchAsync.");

        // Pre-filling every id lets the loops below index result directly without checking that a
        // key exists.
        var result = new Dictionary<int, IndLinksResultModel>();
        foreach (var id in ids)
            result[id] = new IndLinksResultModel
            {
                IndId = id,
                LinkedIndividualsEnabled = linkedIndividualsEnabled,
                LinkedAchievementsEnabled = linkedAchievementsEnabled
            };

        var db = Db;

        if (linkedIndividualsEnabled || linkedAchievementsEnabled)
        {
            // Link types are keyed by id. LinkedTitle1 labels a link seen from its parent end and
            // LinkedTitle2 labels it from its child end.
            var linkTypes = await db.Set<Attain.Storage.Entities.REFLinkType>()
                .AsNoTracking()
                .Select(t => new
                {
                    Id = t.Id,
                    Title = t.Title,
                    LinkedTitle1 = t.LinkedTitle1,
                    LinkedTitle2 = t.LinkedTitle2
                })
                .ToDictionaryAsync(t => t.Id);

            if (linkedIndividualsEnabled)
            {
                // One query takes every link with a requested id at either end, plus both names,
                // so a single row can serve both people.
                var linkTo = await db.Set<Attain.Storage.Entities.CORIndToInd>()
                    .AsNoTracking()
                    .Where(l => ids.Contains(l.ParentId) || ids.Contains(l.ChildId))
                    .Select(l => new
                    {
                        l.ParentId,
                        l.ChildId,
                        l.LinkTypeId,
                        ParentLastName = l.Parent.LastName,
                        ParentFirstName = l.Parent.FirstName,
                        ChildLastName = l.Child.LastName,
                        ChildFirstName = l.Child.FirstName
                    })
                    .ToListAsync();

                // Each row is read once per requested end. If 3 is parent of 9, person 3 gets 9
                // with Side "child" and LinkedTitle1, and if 9 was requested it gets 3 with Side
                // "parent" and LinkedTitle2. An unknown link type gives a null label, and
                // self-links are dropped. Sorting by name before DistinctBy keeps the first of any
                // repeated (other id, side) pair and leaves the list in last-then-first name
                // order.
                foreach (var span in linkTo
                    .Where(l => ids.Contains(l.ParentId))
                    .Select(l => new
                    {
                        IndId = l.ParentId,
                        OtherIndId = l.ChildId,
                        Side = "child",
                        LinkType = linkTypes.TryGetValue(l.LinkTypeId, out var linkType) ? linkType.LinkedTitle1 : null,
                        LastName = l.ChildLastName,
                        FirstName = l.ChildFirstName
                    })
                    .Concat(linkTo
                        .Where(l => ids.Contains(l.ChildId))
                        .Select(l => new
                        {
                            IndId = l.ChildId,
                            OtherIndId = l.ParentId,
                            Side = "parent",
                            LinkType = linkTypes.TryGetValue(l.LinkTypeId, out var linkType) ? linkType.LinkedTitle2 : null,
                            LastName = l.ParentLastName,
                            FirstName = l.ParentFirstName
                        }))
                    .Where(s => s.IndId != s.OtherIndId)
                    .GroupBy(s => s.IndId))
                    result[span.Key].Individuals = span
                        .OrderBy(s => s.LastName).ThenBy(s => s.FirstName)
                        .DistinctBy(s => (s.OtherIndId, s.Side))
                        .Select(s => new IndLinkedIndividualItemModel { IndId = s.OtherIndId, Side = s.Side, LinkType = s.LinkType })
                        .ToList();
            }

            if (linkedAchievementsEnabled)
            {
                // Rows without a role are excluded in the query. Ordering by LinkTypeId makes the
                // later DistinctBy keep the lowest link type for a repeated (achievement, role)
                // pair.
                var linkToAch = await db.Set<Attain.Storage.Entities.CORAchToInd>()
                    .AsNoTracking()
                    .Where(l => ids.Contains(l.IndId) && l.Role != null)
                    .OrderBy(l => l.LinkTypeId)
                    .Select(l => new
                    {
                        l.IndId,
                        l.AchId,
                        LinkTypeId = l.LinkTypeId,
                        RoleMask = l.Role.Mask
                    })
                    .ToListAsync();

                // Only the exact owner, contributor and viewer masks get a label. Any other mask
                // value maps to null and is filtered out before grouping.
                foreach (var span in linkToAch
                    .Select(l => new
                    {
                        l.IndId,
                        l.AchId,
                        l.LinkTypeId,
                        Role = l.RoleMask switch
                        {
                            Role.Owner => "owned",
                            Role.Contributor => "contributed",
                            Role.Viewer => "viewing",
                            _ => null
                        }
                    })
                    .Where(l => l.Role != null)
                    .GroupBy(l => l.IndId))
                    result[span.Key].Achievements = span
                        .DistinctBy(l => (l.AchId, l.Role))
                        .Select(l => new IndLinkedAchievementItemModel
                        {
                            AchId = l.AchId,
                            LinkType = linkTypes.TryGetValue(l.LinkTypeId, out var linkType) ? linkType.Title : null,
                            Group = l.Role
                        })
                        .ToList();
            }
        }

        // Organisation links load whatever the switches say, and links with no organisation are
        // excluded.
        var linkToOrg = await db.Set<Attain.Storage.Entities.CORIndToOrg>()
            .AsNoTracking()
            .Where(l => ids.Contains(l.IndId) && l.Org != null)
            .Select(l => new
            {
                l.IndId,
                l.OrgId,
                Title = l.Org.Title
            })
            .ToListAsync();

        // DistinctBy runs before OrderBy, so a repeated organisation keeps its first fetched row,
        // and the list is then sorted by title.
        foreach (var orgLinks in linkToOrg.GroupBy(o => o.IndId))
            result[orgLinks.Key].Organizations = orgLinks
                .DistinctBy(o => o.OrgId)
                .OrderBy(o => o.Title)
                .Select(o => new LinkedOrgItemModel
                {
                    OrgId = o.OrgId,
                    Title = o.Title
                })
                .ToList();

        return result;
    }
}
