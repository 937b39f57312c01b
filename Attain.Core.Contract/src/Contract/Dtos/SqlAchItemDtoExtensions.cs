/*
 * Turns one SqlAchItemDto row into a light item model, a full item model or an offline cache
 * entry, querying the database only where the row's own columns are not enough. The full and cache
 * paths work in a fixed order: build the primary owner list, then derive range points from the
 * owner ids, then agreement flags from the range points, then a notification count from the
 * agreement. Each step reads the result of the one before, so the order cannot change. The cache
 * path can also skip all of this when the row is not newer than a given time, and it is the only
 * path that adds secondary filter ids.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Attain.Storage;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Storage.Entities;
using Attain.Contract.Sync;

namespace Attain.Contract.Dtos
{
    /// <summary>
    /// Stateless helpers; any method that takes a db may run queries against it.
    /// </summary>
    public static class SqlAchItemDtoExtensions
    {
        /// <summary>
        /// Fills only identity, dates, status, type and owners, with no range points, agreement or
        /// notifications. No preloaded owner map is passed, so a row with OwnerCount &gt; 1 costs
        /// one extra query.
        /// </summary>
        public static CoreItemModel ToItemModelLight(this SqlAchItemDto dtoAch, AttainDbContext db)
        {
            var primaryInds = dtoAch.ListAchItemDtoPrimaryInfoInds(db);

            return new CoreItemModel()
            {
                Id = dtoAch.Id,
                Title = dtoAch.Title,
                StartDate = dtoAch.StartDate,
                EndDate = dtoAch.EndDate,
                Status = new StaItemModel()
                {
                    Id = dtoAch.StatusId,
                    Color = dtoAch.StatusColor,
                    Title = dtoAch.StatusTitle,
                    Active = dtoAch.StatusOpen,
                    ReqAgreeNote = dtoAch.StatusReqApproveNote,
                    Order = dtoAch.StatusOrder
                },
                ItemType = new TypItemModel()
                {
                    Id = dtoAch.TypeId,
                    Title = dtoAch.TypeTitle,
                    ReqAgreeNote = dtoAch.TypeReqApproveNote,
                    Type = "ach"
                },
                PrimaryInds = primaryInds
            };
        }

        /// <summary>
        /// preloadedAdditionalOwners is keyed by DTO Id, which lets a caller converting many rows
        /// avoid one query per row; an Id missing from the map falls back to the database. Null
        /// isTopManager or isAdmin counts as false.
        /// </summary>
        public static AchItemModel ToItemModel(
            this SqlAchItemDto dtoAch,
            AttainDbContext db,
            AccountContextModel account,
            bool? isTopManager = null,
            bool? isAdmin = null,
            Dictionary<int, List<IndWithInfoModel>>? preloadedAdditionalOwners = null)
        {
            var primaryInds = dtoAch.ListAchItemDtoPrimaryInfoInds(db, preloadedAdditionalOwners);

            // ReviewStatus is always created: a null ReviewStatusId becomes 0 and a null
            // ReviewStatusOpen becomes false.
            var ret = new AchItemModel()
            {
                Id = dtoAch.Id,
                Title = dtoAch.Title,
                StartDate = dtoAch.StartDate,
                EndDate = dtoAch.EndDate,
                Status = new StaItemModel()
                {
                    Id = dtoAch.StatusId,
                    Color = dtoAch.StatusColor,
                    Title = dtoAch.StatusTitle,
                    Active = dtoAch.StatusOpen,
                    ReqAgreeNote = dtoAch.StatusReqApproveNote,
                    Order = dtoAch.StatusOrder
                },
                ItemType = new TypItemModel()
                {
                    Id = dtoAch.TypeId,
                    Title = dtoAch.TypeTitle,
                    ReqAgreeNote = dtoAch.TypeReqApproveNote,
                    Type = "ach"
                },
                Type = "ach",
                AchType = "out",
                Complete = dtoAch.Complete,
                Priority = dtoAch.Priority,
                PrimaryInds = primaryInds,
                Confirm = dtoAch.Confirm,
                SuggestionCount = dtoAch.SuggestionCount,

                ReviewStatus = new StaItemModel()
                {
                    Id = dtoAch.ReviewStatusId ?? 0,
                    Color = dtoAch.ReviewStatusColor,
                    Title = dtoAch.ReviewStatusTitle,
                    Active = dtoAch.ReviewStatusOpen ?? false
                }
            };

            // Owner ids come from PrimaryInds, which must already be set; Agreement reads
            // RangePoints and NotificationCount reads Agreement, so these lines must keep this
            // order.
            ret.RangePoints = dtoAch.GetRangePointsFromDto(db, account.IndividualId, ret.PrimaryInds.Select(x => x.Id).ToArray());
            ret.Agreement = dtoAch.GetAchItemModelAgreementFromDto(ret.RangePoints, isTopManager ?? false, isAdmin ?? false);

            ret.NotificationCount = dtoAch.GetAchItemModelNotificationsCount(ret.Agreement, account);

            return ret;
        }

        /// <summary>
        /// With modifyTime set, a row is re-sent only if it changed after that time, and it is sent
        /// as Update; without modifyTime it is sent as Create. Unlike the other two builders,
        /// ItemType.Type is left unset here.
        /// </summary>
        public static CacheAchModel ToCacheAchModel(
            this SqlAchItemDto dtoAch,
            AttainDbContext db,
            AccountContextModel account,
            DateTime? modifyTime = null,
            bool? isTopManager = null,
            bool? isAdmin = null)
        {
            // Equal times count as unchanged: with modifyTime 10:00, ModifiedAt 10:00 returns a
            // stub carrying only Id and ChangeType None, while ModifiedAt 10:01 builds the full
            // entry.
            if (modifyTime.HasValue && dtoAch.ModifiedAt <= modifyTime)
            {
                return new CacheAchModel
                {
                    Id = dtoAch.Id,
                    ChangeType = OfflineChangeType.None,
                    IsStorable = true
                };
            }

            // No preloaded owners are accepted here, so additional owners always come from the
            // database.
            var primaryInds = dtoAch.ListAchItemDtoPrimaryInfoInds(db);

            var ret = new CacheAchModel
            {
                Id = dtoAch.Id,
                Title = dtoAch.Title,
                StartDate = dtoAch.StartDate,
                EndDate = dtoAch.EndDate,
                Status = new StaItemModel()
                {
                    Id = dtoAch.StatusId,
                    Color = dtoAch.StatusColor,
                    Title = dtoAch.StatusTitle,
                    Active = dtoAch.StatusOpen,
                    ReqAgreeNote = dtoAch.StatusReqApproveNote,
                    Order = dtoAch.StatusOrder
                },
                ItemType = new TypItemModel()
                {
                    Id = dtoAch.TypeId,
                    Title = dtoAch.TypeTitle,
                    ReqAgreeNote = dtoAch.TypeReqApproveNote
                },
                Complete = dtoAch.Complete,
                Priority = dtoAch.Priority,
                PrimaryInds = primaryInds,
                Confirm = dtoAch.Confirm,
                SuggestionCount = dtoAch.SuggestionCount,

                ChangeType = modifyTime.HasValue ? OfflineChangeType.Update : OfflineChangeType.Create,
                IsStorable = true
            };

            ret.RangePoints = dtoAch.GetRangePointsFromDto(db, account.IndividualId, ret.PrimaryInds.Select(x => x.Id).ToArray());
            ret.Agreement = dtoAch.GetAchItemModelAgreementFromDto(ret.RangePoints, isTopManager ?? false, isAdmin ?? false);

            ret.NotificationCount = dtoAch.GetAchItemModelNotificationsCount(ret.Agreement, account);

            // Secondary filters are computed from DTO columns alone, with no database access.
            ret.SecondaryFilters = GetSecondaryFilterIdsFromDto(dtoAch);
            return ret;
        }

        /// <summary>
        /// The owner held in the DTO's own columns comes first, and the other primary owners come
        /// from the preloaded map or a query. The result is always sorted.
        /// </summary>
        public static List<IndWithInfoModel> ListAchItemDtoPrimaryInfoInds(
            this SqlAchItemDto dtoAch,
            AttainDbContext db,
            Dictionary<int, List<IndWithInfoModel>>? preloadedAdditionalOwners = null)
        {
            var list = new List<IndWithInfoModel>();
            // Both OwnerTitle and OwnerActive must be non-null, otherwise the DTO's owner is left
            // out entirely.
            if (dtoAch.OwnerTitle != null && dtoAch.OwnerActive != null)
            {
                // The status color is kept only when the owner is active and the account flag is
                // null or true; any other case shows "orange". A null OwnerId becomes 0.
                list.Add(new IndWithInfoModel
                {
                    Id = dtoAch.OwnerId ?? 0,
                    Title = dtoAch.OwnerTitle,
                    Color = dtoAch.OwnerActive == true && (dtoAch.OwnerAccountActive == null || dtoAch.OwnerAccountActive == true) ? dtoAch.OwnerStatusColor : "orange",
                    LastName = dtoAch.OwnerLastName?.Trim(),
                    Active = dtoAch.OwnerActive ?? true
                });
            }

            // A map entry that holds an empty list adds nothing and still skips the query.
            if (dtoAch.OwnerCount > 1)
            {
                // Use preloaded data if available
                if (preloadedAdditionalOwners != null && preloadedAdditionalOwners.TryGetValue(dtoAch.Id, out var additionalOwners))
                {
                    list.AddRange(additionalOwners);
                }
                else
                {
                    // Fallback to original database query
                    var additional = db.Set<CORAchToInd>()
                        .Where(x => x.AchId == dtoAch.Id && x.IndId != dtoAch.OwnerId && x.Role.Primary)
                        .Include(x => x.Ind)
                        .Include(x => x.Ind.Status)
                        .Include(x => x.Ind.Accounts)
                        .Select(a2i => a2i.Ind)
                        .Select(ind => new IndWithInfoModel
                        {
                            Id = ind.Id,
                            Title = ind.FirstName + " " + ind.LastName,
                            Color = ind.Status.Open && ind.Accounts.FirstOrDefault().Active == false ? "orange" : ind.Status.Color,
                            LastName = ind.LastName,
                            Active = ind.Status.Open
                        })
                        .ToList();
                    // The query skips the DTO's own owner by IndId and keeps only links whose role
                    // is Primary. Here "orange" means an open status with an inactive first
                    // account, while a closed status keeps its own color.
                    list.AddRange(additional);
                }
            }

            // Active entries come first because true sorts above false under descending order;
            // ties sort by last name, then by title. For example, an active "Zane" comes before an
            // inactive "Adams".
            return list
                .OrderByDescending(x => x.Active)
                .ThenBy(x => x.LastName)
                .ThenBy(x => x.Title)
                .ToList();
        }

        /// <summary>
        /// Gets the secondary filters count fields from the Dto
        /// </summary>
        /// <param name="dtoAch">The dto from which to read the filter information</param>
        public static IList<int> GetSecondaryFilterIdsFromDto(SqlAchItemDto dtoAch)
        {
            var secondaryFilterIds = new List<int>();
            if (dtoAch.EndDate is null)
            {
                secondaryFilterIds.Add(SecondaryFilterId.AchNoEndDate);
            }
            if (dtoAch.StartDate is null)
            {
                secondaryFilterIds.Add(SecondaryFilterId.AchNoStartDate);
            }
            // A null EndDate makes this comparison false, so a row without an end date is never
            // overdue. The full UTC time is used, so a row that ended at 08:00 today is overdue at
            // 12:00.
            if (DateTime.UtcNow > dtoAch.EndDate)
            {
                secondaryFilterIds.Add(SecondaryFilterId.AchOverdue);
            }

            if (!dtoAch.Approved && !dtoAch.HideApproval)
            {
                secondaryFilterIds.Add(SecondaryFilterId.AchPendingApprovals);
            }

            // Whenever this filter is added, the pending-approval filter above was added too.
            if (!dtoAch.Approved
                && !dtoAch.HideApproval
                && dtoAch.ApprovedCount == 0)
            {
                secondaryFilterIds.Add(SecondaryFilterId.AchPendingFirstTimeApproval);
            }
            if (!dtoAch.HasDeliverable)
            {
                secondaryFilterIds.Add(SecondaryFilterId.AchNoDeliverable);
            }
            if (dtoAch.NoFutureExpectedIndicators)
            {
                secondaryFilterIds.Add(SecondaryFilterId.AchNoFutureExpectedIndicators);
            }
            if (dtoAch.OverdueIndicatorsCount > 0)
            {
                secondaryFilterIds.Add(SecondaryFilterId.AchOverdueIndicators);
            }

            if (dtoAch.NoAchLinkedAbove)
            {
                secondaryFilterIds.Add(SecondaryFilterId.AchNoAchLinkedAbove);
            }

            if (dtoAch.NoAchLinkedBelow)
            {
                secondaryFilterIds.Add(SecondaryFilterId.AchNoAchLinkedBelow);
            }
            return secondaryFilterIds;
        }


        /// <summary>
        /// The first point always comes from the DTO's own owner direction and degree.
        /// </summary>
        public static IList<FilterRangePointModel> GetRangePointsFromDto(
            this SqlAchItemDto dtoAch,
            AttainDbContext db,
            int loggedInIndId,
            int[] ownerIds)
        {
            var list = new List<FilterRangePointModel>();
            GetRangePointFromDto(list, dtoAch.OwnerDirection, dtoAch.OwnerDegree);

            // Inheritance rows from the logged-in individual to each owner add one point per row.
            // Because ownerIds also includes the DTO's owner, its point can appear twice.
            if (dtoAch.OwnerCount > 1 || dtoAch.RangePointsCount > 1)
            {
                try
                {
                    db.Set<CORIndToIndInheritance>()
                        .Where(x => x.Ind1Id == loggedInIndId &&
                                    ownerIds.Contains(x.Ind2Id))
                        .Select(x => new { Direction = x.Direction, Degree = x.Degree })
                        .ToList()
                        .ForEach(x =>
                        {
                            GetRangePointFromDto(list, (int)x.Direction, x.Degree);
                        });

                }
                catch
                {
                    throw;
                }
            }
            // Duplicates are removed by Id and Level, keeping the first: Above/2 from the DTO and
            // Above/2 from a row give one point {4,2}, while Below/1 adds {7,1}.
            return list.DistinctBy(x => new { x.Id, x.Level }).ToList();
        }

        /// <summary>
        /// Self becomes Id 1 and ignores degree; Above becomes 4 and Below becomes 7, each with a
        /// null degree turned into Level 0. A null or unknown direction becomes -1.
        /// </summary>
        public static void GetRangePointFromDto(List<FilterRangePointModel> list, int? direction, int? degree)
        {
            if (direction.HasValue)
            {
                switch (direction.Value)
                {
                    case (int)Direction.Self:
                        list.Add(new FilterRangePointModel { Id = 1 });
                        break;
                    case (int)Direction.Above:
                        list.Add(new FilterRangePointModel { Id = 4, Level = degree ?? 0 });
                        break;
                    case (int)Direction.Below:
                        list.Add(new FilterRangePointModel { Id = 7, Level = degree ?? 0 });
                        break;
                    default:
                        list.Add(new FilterRangePointModel { Id = -1 });
                        break;
                }
            }
            else
            {
                list.Add(new FilterRangePointModel { Id = -1 });
            }
        }

        /// <summary>
        /// CanAgree holds for admins, or with a point of Id 7 and either no Id 1 or a top manager.
        /// CanSee needs Id 1 and no top manager. For example, points {1} and {7,1} give CanAgree
        /// false and CanSee true for an ordinary user, and the reverse for a top manager. Pending
        /// ignores HideApproval.
        /// </summary>
        public static AgreementInfoModel GetAchItemModelAgreementFromDto(
            this SqlAchItemDto dtoAch,
            IList<FilterRangePointModel> rangePoints,
            bool isTopManager,
            bool isAdmin)
        {
            var containsCenterPointId = rangePoints.FirstOrDefault(x => x.Id == 1) != null;
            var containsBelowPointId = rangePoints.FirstOrDefault(x => x.Id == 7) != null;
            var agreement = new AgreementInfoModel
            {
                HideApproval = dtoAch.HideApproval,
                FirstTime = !dtoAch.Approved && dtoAch.ApprovedCount == 0,
                Pending = !dtoAch.Approved,
                CanAgree = (isAdmin || (containsBelowPointId && (!containsCenterPointId || isTopManager))),
                CanSee = containsCenterPointId && !isTopManager,
                ChangesCount = dtoAch.PendingApprovalCount,
                Approve = dtoAch.Approve
            };
            return agreement;
        }

        /// <summary>
        /// Only account's presence matters: null gives 0. Otherwise the count is 1 for an approval
        /// the user can act on, plus 1 for an open item past its end date, plus
        /// OverdueIndicatorsCount; for example, 1 + 1 + 3 gives 5.
        /// </summary>
        public static int GetAchItemModelNotificationsCount(
            this SqlAchItemDto dtoAch,
            AgreementInfoModel agreement,
            AccountContextModel? account = null)
        {
            var count = 0;
            if (account != null)
            {
                count += agreement.HideApproval == false &&
                         agreement.Pending == true &&
                         agreement.CanAgree == true
                    ? 1
                    : 0;
                // The end date is compared with the UTC date at midnight, so an item ending today
                // is not yet counted here, unlike the overdue filter.
                count += dtoAch.StatusOpen &&
                         dtoAch.EndDate.HasValue &&
                         dtoAch.EndDate.Value < DateTime.UtcNow.Date
                    ? 1
                    : 0;
                count += dtoAch.OverdueIndicatorsCount;
            }
            return count;
        }
    }
}
