/*
 * Rebuilds a live FilterModel from a saved favourite filter.
 */
namespace Attain.Contract.Models;

public static class FilterFavoriteModelExtensions
{
        /// <summary>
        /// Keeps each supplied range point whose Id equals the first element of some non-empty
        /// entry in RangePointIdsWithLevels; later elements are ignored. For example, entries [5,
        /// 2] and [9] keep points 5 and 9. Deleted, inactive and keyword options are always reset.
        /// </summary>
        public static FilterModel ToFilterModel(this FilterFavoriteModel fav, ICollection<FilterRangePointModel> rangePoints)
        {
            return new FilterModel
            {
                RangePoints = rangePoints.Where(rp => fav.RangePointIdsWithLevels != null && fav.RangePointIdsWithLevels.Any(x => x.Length > 0 && x[0] == rp.Id)).ToList(),
                Statuses = fav.Statuses,
                Types = fav.Types,
                SelectedSecondaryFiltersOptionIds = fav.SecondaryFiltersOptionIds,
                SelectedPlanningFiltersOptionIds = fav.PlanningFiltersOptionIds,
                StartDate = fav.DateRange?.StartDate,
                EndDate = fav.DateRange?.EndDate,
                Deleted = false,
                InactiveIndividuals = false,
                KeywordSearch = null
            };
        }
}
