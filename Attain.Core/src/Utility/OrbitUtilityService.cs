/*
 * Builds a radial orbit model of achievements from a security-aware view query and attaches the
 * owners of each one. GetAchievementsAsync runs the query, passes the rows to BuildModel with no
 * count limit, then sets its own truncation flag. It then loads assignments with RoleId 3 for
 * unrestricted nodes only and attaches a name-sorted owner list to each. BuildModel removes
 * duplicate rows and links, keeps only what the layout placed, and withholds details on unsecured
 * nodes while keeping their position.
 */
using System.Collections.Concurrent;
using Attain.Contract;
using Attain.Contract.Dtos;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility
{
    /// <inheritdoc cref="IOrbitUtilityService"/>
    [ServiceExport(typeof(IOrbitUtilityService), typeof(IUtilityService))]
    public class OrbitUtilityService : UtilityService, IOrbitUtilityService
    {
        /// <summary>
        /// Every node starts with this title and keeps it unless its row is secured.
        /// </summary>
        private const string RestrictedTitle = "(Restricted access)";

        /// <summary>
        /// Creates an instance of the orbit utility service
        /// </summary>
        public OrbitUtilityService(CoreDependencies coreDependencies) 
            : base(coreDependencies)
        {
        }

        /// <inheritdoc/>
        public async Task<OrbitModel> GetAchievementsAsync(FilterModel filter, OrbitPlacement placement)
        {
            var sqlRows = Utility.Security.AchOrbitQuery(filter, true);
            // Passing int.MaxValue leaves the node count unlimited here; the layout's Truncated
            // flag is then replaced by the row-count check below.
            var model = BuildModel(sqlRows, int.MaxValue, placement);
            model.Truncated = sqlRows.Count >= 9999;

            var accessibleIds = model.Achievements
                .Where(x => !x.Restricted)
                .Select(x => x.Id)
                .ToList();

            // With no unrestricted nodes the database is never opened, since restricted nodes
            // never receive owners.
            if (accessibleIds.Count == 0) return model;

            await using var db = _asyncDbFactory.CreateDbContext();

            // The Contains on the id list becomes an IN filter, so only owners of visible nodes
            // are loaded, read without tracking.
            var assignments = await db.Set<Storage.Entities.CORAchToInd>()
                .AsNoTracking()
                .Where(x => accessibleIds.Contains(x.AchId) && x.RoleId == 3)
                .Select(x => new
                {
                    x.AchId,
                    x.IndId,
                    x.Ind.PreferredName,
                    x.Ind.FirstName,
                    x.Ind.LastName
                })
                .ToListAsync();

            // Distinct on IndId keeps one owner per person even if assignment rows repeat, taking
            // the name from that person's first row. With no preferred name, "Ann" plus an empty
            // last name trims to "Ann", not "Ann ".
            var ownersByAch = assignments.GroupBy(x => x.AchId).ToDictionary(
                g => g.Key,
                g => g.Select(o => o.IndId)
                      .Distinct()
                      .Select(indId =>
                      {
                          var o = g.First(x => x.IndId == indId);
                          return new OrbitOwnerModel
                          {
                              Id = o.IndId,
                              Name = !string.IsNullOrEmpty(o.PreferredName)
                                  ? o.PreferredName
                                  : $"{o.FirstName} {o.LastName}".Trim()
                          };
                      })
                      .OrderBy(o => o.Name)
                      .ToList());

            foreach (var ach in model.Achievements)
            {
                // Nodes without assignments keep their existing Owners value.
                if (ownersByAch.TryGetValue(ach.Id, out var owners))
                {
                    ach.Owners = owners;
                }
            }

            return model;
        }

        /// <summary>
        /// Folds the flat view rows into the orbit model, computing the radial layout
        /// server-side. Private records (and their links) are still included in the query
        /// result so the orbit keeps its shape, but are emitted as restricted nodes whose
        /// detail is withheld.
        /// </summary>
        internal static OrbitModel BuildModel(IEnumerable<SqlAchGraphicalItemDto> rows, int maxCount,
            OrbitPlacement placement = OrbitPlacement.Auto)
        {
            // The stable sort keeps input order within an Id, so First takes each Id's earliest
            // row, and the dictionary keys come out in ascending id order for the layout.
            var ordered = rows.OrderBy(x => x.Id).ToList();
            var distinct = ordered
                .GroupBy(x => x.Id)
                .ToDictionary(g => g.Key, g => g.First());

            // A null LinkTypeId becomes 0 before Distinct, so repeated edges collapse, but the
            // same pair with two link types stays as two links.
            var links = ordered
                .Where(x => x.DirectParentId != null)
                .Select(x => (childId: x.Id, parentId: x.DirectParentId.Value, linkType: x.LinkTypeId ?? 0))
                .Distinct()
                .ToList();

            // Orbital layout is computed server-side.
            var layout = OrbitLayout.Compute(distinct.Keys.ToList(),
                links.Select(x => (x.childId, x.parentId)), maxCount, placement);

            // Rows the layout did not place are dropped.
            var achievements = distinct.Values
                .Where(x => layout.Positions.ContainsKey(x.Id))
                .Select(x =>
                {
                    var pos = layout.Positions[x.Id];
                    // Contextual and Restricted are the inverses of the row's Filtered and Secured
                    // flags.
                    var model = new OrbitAchievementModel
                    {
                        Id = x.Id,
                        Title = RestrictedTitle,
                        Contextual = !x.Filtered,
                        Restricted = !x.Secured,
                        Longitude = pos.Longitude,
                        Latitude = pos.Latitude
                    };

                    // Only secured rows copy their descriptive and status fields.
                    if (x.Secured)
                    {
                        model.Title = x.Title;
                        model.Description = x.Description;
                        model.TypeId = x.TypeId;
                        model.TypeTitle = x.TypeTitle;
                        model.StatusId = x.StatusId;
                        model.StatusTitle = x.StatusTitle;
                        model.StatusColor = x.StatusColor;
                        model.StatusOpen = x.StatusOpen;
                    }

                    return model;
                })
                .ToList();

            // Self-links are dropped, as are links with an unplaced end, so every link joins two
            // emitted nodes.
            var linkModels = links
                .Where(x => x.childId != x.parentId
                         && layout.Positions.ContainsKey(x.childId)
                         && layout.Positions.ContainsKey(x.parentId))
                .Select(x => new OrbitLinkModel
                {
                    ChildId = x.childId,
                    ParentId = x.parentId,
                    LinkTypeId = x.linkType
                })
                .ToList();

            // Truncated here reflects only the layout's own limit.
            return new OrbitModel
            {
                RootId = layout.RootId,
                Truncated = layout.Truncated,
                Achievements = achievements,
                Links = linkModels
            };
        }
    }

}
