/*
 * Maps an achievement indicator to its model and decides whether it is removable, by querying the
 * achievements linked to it and the agree-count history of the linked achievement.
 */
using System.Linq;
using Attain.Contract.Models;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;

namespace Attain.Storage.Entities
{
    public static class AchIndicatorExtensions
    {
        /// <summary>
        /// Delegates to the full ToModel, so the item model costs the same database queries.
        /// </summary>
        public static IndicatorItemModel ToItemModel(this AchIndicator inc, AttainDbContext db)
            => ToModel(inc, db);

        public static IndicatorModel ToModel(this AchIndicator inc, AttainDbContext db)
        {
            var editable = false;
            var cons = db.Set<CORAchToAchIndicator>().Where(x => x.IndicatorId == inc.Id).ToList();
            // Removal is considered only when exactly one achievement is linked; zero or several
            // links leave the indicator non-removable.
            if (cons.Count == 1)
            {
                var achId = cons.First().AchId;
                // Among that achievement's history rows with a positive agree count, takes the
                // earliest row for each distinct count and then the latest of those. For example,
                // count 1 on days 2 and 5 and count 2 on day 7 give day 7.
                var lastIndicatorUpdateDate = db.Set<CORAchHistory>().Where(x => x.Id == achId && x.AgreeCount > 0).ToList()
                    .GroupBy(x => x.AgreeCount)
                    .Select(g => g.OrderBy(e => e.ModifiedAt).First())
                    .OrderByDescending(x => x.ModifiedAt)
                    .FirstOrDefault()?.ModifiedAt;
                // Removable when no such history exists or the indicator was created after that
                // date.
                if (!lastIndicatorUpdateDate.HasValue || inc.CreatedAt > lastIndicatorUpdateDate)
                {
                    editable = true;
                }
            }

            return new IndicatorModel {
                Id = inc.Id,
                Title = inc.Title,
                Date = inc.DueDate,
                Status = inc.Status?.ToItemModel(),
                Removable = editable,
                CreatedAt = inc.CreatedAt,
                CreatedBy = db.GetIndNameByAccId(inc.CreatedBy)
            };
        }
    }
}
