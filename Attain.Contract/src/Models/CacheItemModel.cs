/*
 * Per-item cache metadata: matched secondary filter ids and range points, cache time, offline
 * change type, and flags for detail refresh and storage.
 */
using System.Collections.Generic;
using System;
using Attain.Contract.Sync;

namespace Attain.Contract.Models
{
    public class CacheItemModel
    {
        public IList<int> SecondaryFilters { get; set; }
        public IList<FilterRangePointModel> RangePoints { get; set; }
        public DateTime CachedAt { get; set; }
        public OfflineChangeType ChangeType { get; set; }
        public bool IsDetailUpdateRequired { get; set; }
        /// <summary>
        /// Defaults to true, so an item is storable unless a caller clears it.
        /// </summary>
        public bool IsStorable { get; set; } = true;
    }
}
