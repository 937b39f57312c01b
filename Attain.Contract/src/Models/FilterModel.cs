/*
 * Current filter criteria for item queries: range points, statuses, deleted and inactive toggles,
 * date bounds, and keyword search with options and an OR toggle. It also holds types, owners,
 * priorities, selected secondary and planning option ids, a sort option, linked item and
 * individual ids, and a workspace id.
 */
using Attain.Contract.Enums;
using System;
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class FilterModel
    {
        /// <summary>
        /// No collection or array has an initializer, so unset criteria are null, not empty.
        /// </summary>
        public ICollection<FilterRangePointModel> RangePoints { get; set; }
        public ICollection<StaItemModel> Statuses { get; set; }
        public bool Deleted { get; set; }
        public bool InactiveIndividuals { get; set; }
        /// <summary>
        /// Both date bounds are nullable, so either end of the range can stay open.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string KeywordSearch { get; set; }
        public ICollection<TypItemModel> Types { get; set; }
        public ICollection<IndBasicModel> Owners { get; set; }
        public ICollection<IdTitleModel> Priorities { get; set; }
        public ICollection<IdTitleModel> KeywordSearchOptions { get; set; }
        public bool KeywordSearchOr { get; set; }
        public int[] SelectedSecondaryFiltersOptionIds { get; set; }

        public int[] SelectedPlanningFiltersOptionIds { get; set; }
        public SortOptionItemModel SortOption { get; set; }
        public int[] LinkedAchievementsIds { get; set; }
        public int[] LinkedIndividualsIds { get; set; }
        public int WorkspaceId { get; set; }

    }
}
