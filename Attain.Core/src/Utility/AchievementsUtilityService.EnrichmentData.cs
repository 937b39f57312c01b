/*
 * Builds per-achievement lookups in batches: enrichment data (an optional description plus owning
 * individuals with their department ids) and counts of linked indicators. Enrichment runs one
 * projection query for the achievements. Only when that query finds owners does it run a second
 * query for all of their department memberships, which is grouped in memory and copied onto each
 * owner object. The result is then shaped into a dictionary keyed by achievement id. Indicator
 * counts depend on the account having the indicators feature and are computed by a grouped count
 * on the server.
 */
using Attain.Contract.Enums;
using Attain.Contract;
using Attain.Contract.Dtos;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility
{

    #region General / Analytics

    public partial class AchievementsUtilityService: UtilityService, IAchievementsUtilityService
    {

        /// <summary>
        /// Loads enrichment view data for a batch of achievements: description and owners
        /// (linked individuals with their department ids). Parent and child id lists are
        /// returned empty. Uses one query for the achievements and, when there are owners,
        /// one more for their department memberships.
        /// </summary>
        /// <param name="achievementIds">Achievement ids to enrich.</param>
        /// <param name="includeDescription">When false, the description is not loaded and comes back empty. Default true.</param>
        public async Task<Dictionary<int, AchievementEnrichmentData>> GetAchievementEnrichmentDataAsync(IEnumerable<int> achievementIds, bool includeDescription = true)
        {
            #region — Normalise input —

            // A null sequence is treated like an empty one, so both return an empty dictionary
            // without touching the database.
            List<int> ids = achievementIds?.ToList() ?? new List<int>();
            if (ids.Count == 0)
                return new Dictionary<int, AchievementEnrichmentData>();

            #endregion
            #region — Query 1: description and owners per achievement —

            AttainDbContext context = Db;

            // The projection is translated to SQL, so the includeDescription check picks null on
            // the server. That null becomes an empty string when the result is shaped below.
            var ownerRows =
                await (context.Set<CORAch>().AsNoTracking()
                    .Where(a => ids.Contains(a.Id))
                    .Select(a => new
                    {
                        Id = a.Id,
                        Description = includeDescription
                            ? a.Description
                            : null,
                        Owners = a.AchToIndExplicit.Where(ai => ai.Ind != null).Select(ai => new AchievementOwnerInfo
                        {
                            Id = ai.Ind!.Id,
                            FirstName = ai.Ind!.FirstName,
                            LastName = ai.Ind!.LastName,
                            LinkTypeId = ai.LinkTypeId
                        }).ToList()
                    })).ToListAsync();

            #endregion
            #region — Batch-load individual department memberships —

            // Owner ids are deduplicated so that an individual who owns several achievements is
            // looked up only once in the membership query.
            List<int> allOwnerIds = ownerRows.SelectMany(a => a.Owners).Select(o => o.Id).Distinct().ToList();
            if (allOwnerIds.Count > 0)
            {
                var memberships = await (context.Set<CORIndToDepartment>().AsNoTracking()
                    .Where(l => allOwnerIds.Contains(l.IndId))
                    .Select(l => new { l.IndId, l.DepartmentId })).ToListAsync();

                // Each individual's department ids are deduplicated and sorted ascending. For
                // example, membership rows (5,3), (5,3) and (5,1) for individual 5 give [1, 3].
                var byInd = memberships.GroupBy(l => l.IndId)
                    .ToDictionary(g => g.Key, g => g.Select(l => l.DepartmentId).Distinct().OrderBy(id => id).ToList());

                // Each owner gets its own copy of the list, so owners sharing an individual id
                // never share one list instance. An owner with no membership rows gets an empty
                // list. When no owners exist at all, this block is skipped and DepartmentIds are
                // not set here.
                foreach (AchievementOwnerInfo owner in ownerRows.SelectMany(a => a.Owners))
                    owner.DepartmentIds = byInd.TryGetValue(owner.Id, out List<int>? depts) ? depts.ToList() : new List<int>();
            }

            #endregion
            #region — Shape per-ach Dictionary —

            // Ids with no matching achievement row are absent from the dictionary. Duplicate input
            // ids cause no clash, because the query returns each achievement once.
            var result = ownerRows.ToDictionary(a => a.Id, a => new AchievementEnrichmentData
            {
                Description = a.Description ?? string.Empty,
                ParentIds = new List<int>(),
                ChildIds = new List<int>(),
                Owners = a.Owners
            });

            #endregion

            return result;
        }

        /// <summary>
        /// UI: number of linked indicators per achievement id. Only <c>CORAchToAchIndicator</c> links
        /// whose <c>Indicator</c> is not null are counted.
        /// </summary>
        public async Task<IReadOnlyDictionary<int, int>> GetAchievementIndicatorCountsBatchAsync(int[] achIds)
        {
            Dictionary<int, int> result = new Dictionary<int, int>();
            if (achIds == null || achIds.Length == 0)
                return result;

            // When the feature check fails, a warning is logged and the empty dictionary is
            // returned, so callers cannot tell this case apart from having no links.
            if (!AccountContext.Service.HasFeature((int)FeatureType.IndicatorsEnabled))
            {
                Log.Warning("Account does not have access to the Indicators feature in AchievementsUtilityService.GetAchievementIndicatorCountsBatchAsync.");
                return result;
            }

            // Counting is grouped on the server by achievement id. Achievements with no qualifying
            // links produce no row, so they are missing from the result rather than mapped to 0.
            var rows = await (Db.Set<CORAchToAchIndicator>().AsNoTracking()
                .Where(l => achIds.Contains(l.AchId) && l.Indicator != null)
                .GroupBy(l => l.AchId)
                .Select(g => new { AchId = g.Key, Count = g.Count() }))
                .ToListAsync();

            foreach (var row in rows)
                result[row.AchId] = row.Count;

            return result;
        }

        #endregion
    }
}
