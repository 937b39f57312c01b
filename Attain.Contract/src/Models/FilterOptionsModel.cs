/*
 * Choices offered for building filters: saved favorites and the default one, range favorites and
 * points, date ranges, status favorites and statuses, types and sort options. It also carries
 * fiscal year settings, secondary and planning sections with their options, priorities and keyword
 * search options.
 */
using Attain.Contract.Enums;
using System;
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class FilterOptionsModel
    {
        /// <summary>
        /// Every collection starts null until filled.
        /// </summary>
        public ICollection<FilterFavoriteModel> Favorites { get; set; }
        public FilterFavoriteModel DefaultFavorite { get; set; }
        public ICollection<FilterRangeFavoriteModel> RangeFavorites { get; set; }
        public ICollection<FilterRangePointModel> RangePoints { get; set; }
        [Obsolete("This is not used in new range model. Remove this property when we don't use old range anymode.")]
        public ICollection<IdTitleModel> RangeRoles { get; set; }
        public ICollection<FilterDateRangeModel> DateRanges { get; set; }
        public ICollection<StatusFavoriteItemModel> StatusFavorites { get; set; }
        public ICollection<StaItemModel> Statuses { get; set; }
        public ICollection<TypItemModel> Types { get; set; }
        public ICollection<SortOptionItemModel> SortOptions { get; set; }
        public FiscalYearSettingsModel FiscalYearSettings { get; set; }
        /// <summary>
        /// Sections and options are separate flat lists; each FilterSecondaryOptionModel ties back
        /// to a section through its Section value.
        /// </summary>
        public ICollection<FilterSecondarySectionModel> SecondarySections { get; set; }
        public ICollection<FilterSecondaryOptionModel> SecondaryOptions { get; set; }
        public ICollection<IdTitleModel> Priorities { get; set; }
        /// <summary>
        /// Planning choices reuse the secondary section and option types.
        /// </summary>
        public ICollection<FilterSecondarySectionModel> PlanningSections { get; set; }
        public ICollection<FilterSecondaryOptionModel> PlanningOptions { get; set; }
        public ICollection<IdTitleModel> KeywordSearchOptions { get; set; }

    }
}
