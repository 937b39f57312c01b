/*
 * Saved filter favorite: id, internal id, title and order. It stores the range points, roles,
 * statuses, date range and types it selects, toggles for deleted items and inactive individuals,
 * and secondary and planning option ids. It also has its own active, default and category values
 * plus per-scope flags.
 */
using Attain.Contract.Enums;
using System.Collections.Generic;
using System.Security.Principal;

namespace Attain.Contract.Models
{
    public class FilterFavoriteModel
    {
        public int Id { get; set; }
        public string InternalId { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Each entry is a whole int array, not a single id.
        /// </summary>
        public ICollection<int[]> RangePointIdsWithLevels { get; set; }
        public ICollection<int> RangeRoleIds { get; set; }
        public ICollection<StaItemModel> Statuses { get; set; }
        public FilterDateRangeModel DateRange { get; set; }
        public ICollection<TypItemModel> Types { get; set; }
        public bool Deleted { get; set; }
        public bool InactiveIndividuals { get; set; }
        public int[] SecondaryFiltersOptionIds { get; set; }
        public int[] PlanningFiltersOptionIds { get; set; }
        public int Order { get; set; }
        public string ControllerRef { get; set; }
        public bool Active { get; set; }
        public bool Default { get; set; }
        public string Category { get; set; }
        /// <summary>
        /// Each scope holds its own Active and Default flags beside the favorite's own Active and
        /// Default; no collection here is initialized, so each stays null until set.
        /// </summary>
        public ICollection<FilterFavoriteScopeModel> Scopes { get; set; }

    }
}
