/*
 * Returns one page of linked indicators per achievement for a batch of achievement ids, gated on
 * the account's indicators feature. A single server-side query takes, for each achievement, the
 * first skip + take indicator links ordered by due date and then by indicator id. The rows are
 * grouped by achievement in memory, re-ordered the same way, paged and mapped to item models with
 * an overdue flag. Achievements whose page is empty are left out of the dictionary.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models.Ai;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Core.Contract.Configuration;
using Attain.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Core.Utility
{
    public partial class AchievementsUtilityService : UtilityService, IAchievementsUtilityService
    {
        public async Task<IReadOnlyDictionary<int, IList<AchIndicatorItemModel>>>
            GetAchievementIndicatorsBatchAsync(
                int[] achIds,
                int skipPerAchievement,
                int takePerAchievement)
        {
            var result = new Dictionary<int, IList<AchIndicatorItemModel>>();

            // A null or empty id array, or a non-positive page size, returns an empty dictionary,
            // while a negative skip is treated as 0.
            if (achIds == null
                || achIds.Length == 0
                || takePerAchievement <= 0)
            {
                return result;
            }

            if (skipPerAchievement < 0)
                skipPerAchievement = 0;

            // Align with access control behavior
            if (!AccountContext.Service.HasFeature(
                    (int)FeatureType.IndicatorsEnabled))
            {
                Log.Warning(
                    "Account does not have access to the Indicators feature in AchievementsUtilityService.GetAchievementIndicatorsBatchAsync.");
                return result;
            }

            // One query, projected server-side
            // Order within each achievement by due date, then by indicator id,
            // and fetch enough rows per achievement to cover the requested page
            var today = System.DateTime.UtcNow.Date;

            // The per-achievement Take limits the rows fetched to what the requested page needs.
            // For example, skip 10 and take 5 fetch at most 15 links for each achievement, ordered
            // by due date and then by indicator id.
            var query =
                Db.Set<Attain.Storage.Entities.CORAch>()
                  .AsNoTracking()
                  .Where(a => achIds.Contains(a.Id))
                  .SelectMany(a => a.AchToIndicator
                      .Where(l => l.Indicator != null)
                      .OrderBy(l => l.Indicator.DueDate)
                      .ThenBy(l => l.IndicatorId)
                      .Take(skipPerAchievement + takePerAchievement)
                      .Select(l => new
                      {
                          l.AchId,
                          l.IndicatorId,
                          l.Indicator.Title,
                          l.Indicator.DueDate,
                          StatusTitle =
                              l.Indicator.Status != null
                                  ? l.Indicator.Status.Title
                                  : null,
                          StatusOpen =
                              l.Indicator.Status != null
                                  ? l.Indicator.Status.Open
                                  : false,
                          AchStatusOpen =
                              a.Status != null
                                  ? a.Status.Open
                                  : false
                      }));

            var rows = await query.ToListAsync();

            // Group once in memory and page within each achievement
            foreach (var achGroup in rows.GroupBy(r => r.AchId))
            {
                // Sorting again in memory restores the per-achievement order after grouping, then
                // the skip is applied. With skip 10 and take 5, the 11th to 15th indicators are
                // returned. Ties on DueDate are broken by IndicatorId, so pages do not overlap.
                var items =
                    achGroup
                        .OrderBy(r => r.DueDate)
                        .ThenBy(r => r.IndicatorId)
                        .Skip(skipPerAchievement)
                        .Take(takePerAchievement)
                        .Select(r => new AchIndicatorItemModel
                        {
                            IndicatorId = r.IndicatorId,
                            AchId = achGroup.Key,
                            Title = r.Title,
                            DueDate = r.DueDate,
                            StatusTitle = r.StatusTitle,
                            StatusOpen = r.StatusOpen,
                            Overdue = r.StatusOpen && r.DueDate.Date < today
                        })
                        .ToList();

                // Achievements whose page is empty, because they have no links or fewer links than
                // the skip, get no key rather than an empty list.
                if (items.Count > 0)
                {
                    result[achGroup.Key] = items;
                }
            }

            return result;
        }
    }
}
