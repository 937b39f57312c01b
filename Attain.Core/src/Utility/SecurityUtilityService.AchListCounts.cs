/*
 * Works out which secondary filter options to offer for the current achievement list filter. It
 * runs three aggregate queries side by side and turns their results into option ids, type ids,
 * priorities and owners. DynamicSecondaryFilters builds three variants of the achievement list
 * base query and starts one background work item per variant. It waits for all of them, then
 * copies the type and priority masks into the counts row. The three private helpers each read that
 * merged row: one maps nonzero counts to secondary filter ids, one maps priority mask flags to
 * titled entries, and one matches cached achievement item types against the type mask.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Misc;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Misc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Attain.Contract.Dtos;
using Attain.Core.Contract.Utility;



namespace Attain.Core.Utility
{
    public partial class SecurityUtilityService : UtilityService
    {

        /// <summary>
        /// Dynamically returns the MEC filter settings.
        /// </summary>
        /// <param name="filter">The user-specified filter criteria</param>
        public FilterSecondaryActiveOptionsModel DynamicSecondaryFilters(FilterModel filter)
        {

            //AchievementList base query, list (_viAchListList+Secondary templates), and list count query

            var expectedStatusId = Utility.Filters.GetCachedStatuses().FirstOrDefault(s => s.InternalRef.Equals("Expected"))?.Id ?? 0;
            var approvalHierarchy= AccountContext.Current.IsAdmin ? "" : "AND i2i.IndDirection IN (0, 2)";

            // Shared by all three work items below, each of which passes it along with a label
            // naming this method and the part it runs.
            var sb = new StringBuilder();
            // Filled in by the work items and only read after Task.WaitAll, so nothing reads them
            // while the queries are still running.
            SqlAchSecondariesDto secondaries = null;
            SqlAchSecondaryTypesDto prioritiesAndTypes = null;
            IndBasicModel[] owners = null;

            // The variants differ only in the last two flags: the first feeds the counts query,
            // the third feeds the type and priority masks, and the second feeds the owner list.
            var baseQuery1 = PrepareAchListBaseQuery(filter, true, null , false, false );
            var baseQuery2 = PrepareAchListBaseQuery(filter, true, null, true, false);
            var baseQuery3 = PrepareAchListBaseQuery(filter, true, null, false, true);
            

            // Produces one row of counts in which each SUM adds 1 per list row whose condition
            // holds, so a row with AchStatusId 1, LinkCount 0 and ProjectFilter 0 adds 1 to
            // NoAchLinkedBelow. The expected status id is spliced into the text and falls back to
            // 0 when no cached status has the internal ref Expected. @nowDt is bound to one UTC
            // instant, so every overdue check compares against the same time.
            var t1 = DoWorkAsync(sw =>
            {
                secondaries = DoQueryFilter<SqlAchSecondariesDto>(baseQuery1,
                @"SQL+
                SELECT  
                    SUM(list.NoStartDate) AS NoStartDate,
                    SUM(list.NoEndDate) AS NoEndDate,
                    -- Only tag if not achieved/in progress (AchStatus 1 or 2)
		            SUM(CASE WHEN list.AchStatusId IN (1, 2) AND list.LinkCount = 0 AND list.ProjectFilter = 0 THEN 1 ELSE 0 END) AS NoAchLinkedBelow,
                    SUM(CASE WHEN list.AchStatusId IN (1, 2) AND list.UpCount = 0 AND list.ProjectFilter = 0 THEN 1 ELSE 0 END) AS NoAchLinkedAbove,
                    @achOverdue
		            SUM(CASE WHEN list.CollStatusId = " +  expectedStatusId + @" AND list.AchStatusId = 1 AND @nowDt > list.AchEndDt THEN 1 ELSE 0 END) AS OverdueAchievements,
		            SUM(CASE WHEN list.CollStatusId = " +  expectedStatusId + @" AND list.AchStatusId = 2 AND list.MetPastCount < list.MetPercentCount THEN 1 ELSE 0 END) AS OverdueIndicators,
		            SUM(CASE WHEN list.CollStatusId = " +  expectedStatusId + @" AND list.MetPastCount = list.MetPercentCount AND (list.MetFutureCount != list.MetPercentCount) THEN 1 ELSE 0 END) AS NoFutureExpectedIndicators,
		            SUM(CASE WHEN list.DelCount = 0 THEN 1 ELSE 0 END) AS NoDeliverable,
		            SUM(CASE WHEN list.ApprovalCount > 0 THEN 1 ELSE 0 END) AS PendingApproval,
		            SUM(CASE WHEN list.ApprovalCount = 0 AND list.DelCount = 0 THEN 1 ELSE 0 END) AS PendingConfirmation,
		            SUM(CASE WHEN list.ApprovalCount = 0 AND list.DelCount = 0 AND list.FirstApprovalAttempt = 1 THEN 1 ELSE 0 END) AS PendingFirstTimeApproval,
                    
                    200 & 1023 & 1024 & Sum(CASE WHEN list.PriorityFilter IS NULL THEN 1024 ELSE 1 << list.PriorityFilter END) AS PriorityMask
	            FROM FilteredList list
                LEFT JOIN CORInd owner ON owner.Id = list.OwnId

                @joins
                WHERE ManagerRank = 1
                SQL-",
                missingSchemaErrorReturnsEmpty: false,
                commandTimeout: 900,
                paramsObjects: new Dictionary<string, object>
                {
                    {"nowDt", DateTime.UtcNow },


                }).FirstOrDefault();
            }, $"{nameof(DynamicSecondaryFilters)}[Basic]", sb);

            var t2 = DoWorkAsync(sw =>
            {
                // SUM(DISTINCT ...) over powers of two builds a bitmask because each distinct
                // value adds its bit once, so priorities 1, 1 and 3 give 2 + 8 = 10. A null
                // priority contributes 1024, while a null type contributes 0 and so sets no bit.
                prioritiesAndTypes = DoQueryFilter<SqlAchSecondaryTypesDto>(baseQuery3,
                @"SQL+
                SELECT 
                    Sum(DISTINCT CASE WHEN list.PriorityFilter IS NULL THEN 1024 ELSE 1 << list.PriorityFilter END) AS PriorityMask,
                    Sum(DISTINCT CASE WHEN list.TypPortFilter IS NULL THEN 0 ELSE 1 << list.TypPortFilter END) AS TypeMask
                FROM FilteredList list
                JOIN CORInd owner ON owner.Id = list.OwnId
                @joins
                WHERE ManagerRank = 1 AND @condition
                SQL-").FirstOrDefault();
            }, $"{nameof(DynamicSecondaryFilters)}[TypesPriorities]", sb);

            var t3 = DoWorkAsync(sw =>
            {
                // Returns each owner once, grouped by Id and Title and sorted by title, for the
                // rows kept by the owner variant of the base query.
                owners = DoQueryEntities<IndBasicModel>(baseQuery2, 
                @"SQL+
                SELECT  
                    owner.Id,
                    owner.Title
	            FROM FilteredList list
                JOIN CORInd owner ON owner.Id = list.OwnId
                @joins
                WHERE ManagerRank = 1 AND @condition
                GROUP BY owner.Id, owner.Title
                ORDER BY owner.Title asc
                SQL-", commandTimeout: 900);
            }, $"{nameof(DynamicSecondaryFilters)}[Owners]", sb);

            // Blocks until all three work items finish, so the three locals are complete before
            // they are merged below.
            Task.WaitAll([t1, t2, t3]);

            // The masks from the distinct-value query replace whatever the counts query set, so
            // the helpers below only need the single counts row.
            secondaries.TypeMask = prioritiesAndTypes.TypeMask;
            secondaries.PriorityMask = prioritiesAndTypes.PriorityMask;

            // A null selection is treated as empty. Union keeps options the user already selected
            // even if their count is now zero, and drops duplicates: AchNoEndDate that is both
            // selected and counted 3 appears once.
            var filterOptionIds = filter.SelectedSecondaryFiltersOptionIds ?? [];
            var result = new FilterSecondaryActiveOptionsModel()
            {
                SecondaryActiveOptionsIds = filterOptionIds.Union(GetSecondaryFilterIdsFromCountsAch(secondaries)).ToArray(),
                SecondaryActiveTypesIds = GetSecondaryFilterTypesFromCountsAch(secondaries),
                SecondaryActivePriorities = GetSecondaryFilterPrioritiesFromCountsAch(secondaries),
                SecondaryActiveOwners = owners,
            };
            return result;
        }

        /// <summary>
        /// Provides a list of achievement secondary filters that have a count
        /// </summary>
        private int[] GetSecondaryFilterIdsFromCountsAch(SqlAchSecondariesDto dto)
        {
            // Checks each count in a fixed order and adds the matching id only when the count is
            // above zero. With NoEndDate = 3 and all other counts 0 the result is just
            // AchNoEndDate, and all-zero counts give an empty array.
            var result = new List<int>();

            if (dto.NoAchLinkedBelow > 0)
            {
                result.Add(SecondaryFilterId.AchNoAchLinkedBelow);
            }
            if (dto.NoAchLinkedAbove > 0)
            {
                result.Add(SecondaryFilterId.AchNoAchLinkedAbove);
            }
            if (dto.NoEndDate > 0)
            {
                result.Add(SecondaryFilterId.AchNoEndDate);
            }
            if (dto.NoStartDate > 0)
            {
                result.Add(SecondaryFilterId.AchNoStartDate);
            }
            if (dto.OverdueAchievements > 0)
            {
                result.Add(SecondaryFilterId.AchOverdue);
            }
            if (dto.OverdueIndicators > 0)
            {
                result.Add(SecondaryFilterId.AchOverdueIndicators);
            }
            if (dto.NoFutureExpectedIndicators > 0)
            {
                result.Add(SecondaryFilterId.AchNoFutureExpectedIndicators);
            }
            if (dto.NoDeliverable > 0)
            {
                result.Add(SecondaryFilterId.AchNoDeliverable);
            }
            if (dto.PendingApproval > 0)
            {
                result.Add(SecondaryFilterId.AchPendingApprovals);
            }
            if (dto.PendingConfirmation > 0)
            {
                result.Add(SecondaryFilterId.AchPendingConfirmations);
            }
            if (dto.PendingFirstTimeApproval > 0)
            {
                result.Add(SecondaryFilterId.AchPendingFirstTimeApproval);
            }


            return [.. result];
        }

        /// <summary>
        /// Provides a list of achievement priorities from potential displayed in the type count model
        /// </summary>
        private IdTitleModel[] GetSecondaryFilterPrioritiesFromCountsAch(SqlAchSecondariesDto dto)
        {
            // Checks the flags in a fixed order, the no-priority entry (Id 0) first and then
            // priorities 1 to 10, so the result is already sorted by Id. Each flag found adds one
            // entry whose title is its number.
            var result = new List<IdTitleModel>();

            if (dto.PriorityMask.HasFlag(PriorityMask.Undefined))
            {
                result.Add(new IdTitleModel { Id = 0, Title = "No priority set" });
            }
            if (dto.PriorityMask.HasFlag(PriorityMask.P1))
            {
                result.Add(new IdTitleModel { Id = 1, Title = "1" });
            }
            if (dto.PriorityMask.HasFlag(PriorityMask.P2))
            {
                result.Add(new IdTitleModel { Id = 2, Title = "2" });
            }
            if (dto.PriorityMask.HasFlag(PriorityMask.P3))
            {
                result.Add(new IdTitleModel { Id = 3, Title = "3" });
            }
            if (dto.PriorityMask.HasFlag(PriorityMask.P4))
            {
                result.Add(new IdTitleModel { Id = 4, Title = "4" });
            }
            if (dto.PriorityMask.HasFlag(PriorityMask.P5))
            {
                result.Add(new IdTitleModel { Id = 5, Title = "5" });
            }
            if (dto.PriorityMask.HasFlag(PriorityMask.P6))
            {
                result.Add(new IdTitleModel { Id = 6, Title = "6" });
            }
            if (dto.PriorityMask.HasFlag(PriorityMask.P7))
            {
                result.Add(new IdTitleModel { Id = 7, Title = "7" });
            }
            if (dto.PriorityMask.HasFlag(PriorityMask.P8))
            {
                result.Add(new IdTitleModel { Id = 8, Title = "8" });
            }
            if (dto.PriorityMask.HasFlag(PriorityMask.P9))
            {
                result.Add(new IdTitleModel { Id = 9, Title = "9" });
            }
            if (dto.PriorityMask.HasFlag(PriorityMask.P10))
            {
                result.Add(new IdTitleModel { Id = 10, Title = "10" });
            }
            return [.. result];
        }

        /// <summary>
        /// Provides the types from potential displayed types in the type count model
        /// </summary>
        private int[] GetSecondaryFilterTypesFromCountsAch(SqlAchSecondariesDto dto)
        {
            var result = new List<int>();

            // Only cached item types whose subject ref is ach are considered, and types with no
            // TypeMask are skipped. A type is kept when HasFlag finds its mask in the merged type
            // mask, so the ids follow the cache order.
            var achTypes= Utility.Filters.GetCachedItemTypes().Where(t =>  t.SubjectInternalRef == "ach").ToList();

            foreach (var achType in achTypes)
            {
                if (achType.TypeMask.HasValue)
                {
                    if (dto.TypeMask.HasFlag(achType.TypeMask.Value))
                    {
                        result.Add(achType.Id);
                    }
                }
            }
            return [.. result];
        }

        
    }
}
