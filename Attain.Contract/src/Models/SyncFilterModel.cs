/*
 * Bundles the filter choices and defaults used for sync: date ranges, favorites, focal ranges and
 * points, individuals, include options and secondary sections. No collection is created here, so
 * each stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class SyncFilterModel
    {
        /// <summary>
        /// Members marked Obsolete still work but raise compiler warnings where used; this one
        /// names DateRanges as its replacement.
        /// </summary>
        [Obsolete("Use DateRanges instead.")]
        public ICollection<SearchTimelineItemModel> Timeframes { get; set; }
        public ICollection<FilterDateRangeModel> DateRanges { get; set; }
        /// <summary>
        /// The attribute names DefaultFilterFavorite as the replacement for this member.
        /// </summary>
        [Obsolete("Use DefaultFilterFavorite instead.")]
        public SearchFavoriteItemModel DefaultSearchFavorite { get; set; }
        public FilterFavoriteModel DefaultFilterFavorite { get; set; }
        public ICollection<StatusFavoriteItemModel> StatusFavorites { get; set; }
        public ICollection<StatusFavoriteItemModel> StatusFavorites2 { get; set; }
        public ICollection<FocalRangeItemModel> FocalRanges { get; set; }
        public FocalRangeItemModel DefaultFocalRange { get; set; }
        public ICollection<FocalPointItemModel> FocalRangePoints { get; set; }
        /// <summary>
        /// The four focal-individual and include-option members carry the same kind of warning and
        /// point to the Filter* models.
        /// </summary>
        [Obsolete("Use Filter* Models when it's not needed anymore.")]
        public ICollection<FocalIndividualItemModel> FocalIndividuals { get; set; }
        [Obsolete("Use Filter* Models when it's not needed anymore.")]
        public FocalIndividualItemModel DefaultFocalIndividual { get; set; }
        [Obsolete("Use Filter* Models when it's not needed anymore.")]
        public ICollection<IncludeOptionItemModel> IncludeOptions { get; set; }
        [Obsolete("Use Filter* Models when it's not needed anymore.")]
        public IncludeOptionItemModel DefaultIncludeOption { get; set; }
        public ICollection<FilterSecondarySectionModel> SecondarySections { get; set; }
        public ICollection<FilterSecondaryOptionModel> SecondaryOptions { get; set; }
    }
}
