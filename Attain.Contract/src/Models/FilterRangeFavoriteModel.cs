/*
 * Saved range selection with an id, a reference, a title, order, visibility and range points with
 * levels.
 */
using Attain.Contract.Enums;
using System;
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class FilterRangeFavoriteModel
    {
        public int Id { get; set; }
        public string InternalRef { get; set; }
        public string Title { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// Each entry is an int array, in the same shape as
        /// FilterFavoriteModel.RangePointIdsWithLevels.
        /// </summary>
        public ICollection<int[]> RangePointIdsWithLevels { get; set; }
        [Obsolete("We don't need this in new range model. Remove this property after we don't use range with roles anymore.")]
        public int[] RoleIds { get; set; }
        public bool Visible { get; set; }
    }
}
