/*
 * Builds the reference data behind filter screens: range points, range favorites, status
 * favorites, relative date ranges, sort options, default favorites, secondary filter sections and
 * keyword search options. Item types and statuses are read through Cache.Get under fixed keys.
 * GetStatusFavorites draws on those cached statuses when no list is passed in. Secondary filter
 * options come from a lazily resolved factory, which is first touched when a secondary filter
 * method runs. Date ranges, sort options and default favorites are worked out on each call from
 * settings read through Db.
 */
#nullable disable
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Filters;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Linq.Expressions;

namespace Attain.Core.Utility
{
    [ServiceExport(typeof(IFiltersUtilityService), typeof(IUtilityService))]
    public partial class FiltersUtilityService : UtilityService, IFiltersUtilityService
    {
        /// <summary>
        /// Sort option InternalRef values matched by ApplySortAvailability: the approval ref is
        /// dropped outright, while the priority and review refs are switched off by a setting or a
        /// feature check.
        /// </summary>
        private const int ApprovalSortRef = 12;
        private const int PrioritySortRef = 15;
        private const int ReviewSortRef = 16;

        /// <summary>
        /// Resolved only on first access of SecondaryOptions, so constructing the service does not
        /// build the factory; every secondary filter method below goes through it.
        /// </summary>
        private readonly System.Lazy<FilterSecondaryOptionsFactory> _secondaryOptions;
        private FilterSecondaryOptionsFactory SecondaryOptions => _secondaryOptions.Value;

        public FiltersUtilityService(
            CoreDependencies coreDependencies,
            System.Lazy<FilterSecondaryOptionsFactory> secondaryOptions) : base(coreDependencies)
        {
            _secondaryOptions = secondaryOptions;
        }

        /// <summary>
        /// Builds a fresh list of individual option ids on every access, so
        /// GetSecondaryFiltersActiveOptionsInd, which reads it twice, walks the factory's options
        /// twice.
        /// </summary>
        private List<int> FilterSecondaryIndOptions => SecondaryOptions.FilterSecondaryIndividualsOptions.Select(opt => opt.Id).ToList();

        /// <summary>
        /// Same as the individual list, for the achievement options; only
        /// GetSecondaryFiltersStaticOptions reads it here.
        /// </summary>
        private List<int> FilterSecondaryAchOptions => SecondaryOptions.FilterSecondaryAchievementsOptions.Select(opt => opt.Id).ToList();

        public ICollection<FilterRangePointModel> GetRangePoints(bool preselected = false)
        {
            // A new list is built per call, so callers may change it. preselected sets Selected on
            // all four points and also moves the My Management Level from 1 to -1; My Reports
            // keeps Level -1 either way. Ids 1, 4, 7 and -1 are the range point ids that
            // GetRangeFavorites refers to.
            return new List<FilterRangePointModel>
            {
                new FilterRangePointModel {Id = 1, Title = "My", IndDirection = 0, Selected = preselected, Order = 1},
                new FilterRangePointModel {Id = 4, Title = "My Management", IndDirection = 1, Selected = preselected, Level = preselected ? -1 : 1, MaxLevel = 3, Order = 4},
                new FilterRangePointModel {Id = 7, Title = "My Reports", IndDirection = 2, Selected = preselected, Level = -1, MaxLevel = 3, Order = 7},
                new FilterRangePointModel {Id = -1, Title = "Others", IndDirection = -1, Selected = preselected, Order = 11},
            };
        }

        public ICollection<FilterRangeFavoriteModel> GetRangeFavorites(string subject = "ach")
        {
            // One array instance is shared as RoleIds by every favorite built in this call.
            int[] roleIds = { 8, };

            // Each RangePointIdsWithLevels entry pairs a range point id from GetRangePoints with a
            // level; myDirectReports uses [7, 1], myAllReports uses [7, -1], and all lists every
            // range point.
            var favorites = new List<FilterRangeFavoriteModel>
            {
                new FilterRangeFavoriteModel {Id = 1, InternalRef = "my", Title = "My", Visible = true, Order = 1, RangePointIdsWithLevels = new List<int[]> { new[]{1,0} }, RoleIds = roleIds},
                new FilterRangeFavoriteModel {Id = 2, InternalRef = "myManagers", Title = "My Manager's", Visible = true, Order = 2, RangePointIdsWithLevels = new List<int[]>{ new [] { 4, 1 } }, RoleIds = roleIds },
                new FilterRangeFavoriteModel {Id = 3, InternalRef = "myDirectReports", Title = "My Direct Reports'", Visible = true, Order = 3, RangePointIdsWithLevels = new List<int[]>{ new [] { 7, 1 } }, RoleIds = roleIds },
                new FilterRangeFavoriteModel {Id = 4, InternalRef = "myAllReports", Title = "My Reports'", Visible = true, Order = 4, RangePointIdsWithLevels = new List<int[]>{ new [] { 7, -1 } }, RoleIds = roleIds },
                new FilterRangeFavoriteModel {Id = 5, InternalRef = "myAndManagerAndDirectReports", Title = "My, My Manager's and My Direct Reports'", Visible = true, Order = 5, RangePointIdsWithLevels = new List<int[]>{ new [] { 1, 0 }, new [] { 4, 1 }, new [] { 7, 1 }, }, RoleIds = roleIds },
                new FilterRangeFavoriteModel {Id = 6, InternalRef = "all", Title = "All", Visible = true, Order = 6, RangePointIdsWithLevels = new List<int[]>{ new [] { 1, 0 }, new [] { 4, -1 }, new [] { 7, -1 }, new [] { -1, -1 }, }, RoleIds = roleIds},
            };

            if (subject == "ind")
            {
                // Removing "'s" before the bare apostrophe matters: "My Manager's" becomes "My
                // Manager" and "My Direct Reports'" becomes "My Direct Reports", while the reverse
                // order would leave "My Managers". Any subject other than "ind" keeps the titles
                // unchanged.
                favorites.ForEach(x => x.Title = x.Title.Replace("'s", "").Replace("'", ""));
            }

            return favorites;
        }

        public ICollection<StatusFavoriteItemModel> GetStatusFavorites(string type = "ach", bool showInactive = true, ICollection<StaItemModel> statuses = null)
        {
            var account = this.AccountContext.Current;

            // Any type other than "ind", including "all", maps to subject id 3; for "all" the
            // filter below ignores the id.
            var subjectId = type == "ind" ? 2 : 3;

            // A caller-supplied list is used as given; each branch below still narrows it by
            // SubjectId, so a mixed list yields only the statuses of the matching subject.
            if (statuses == null)
            {
                statuses = this.GetCachedStatuses().Where(s => type == "all" || s.SubjectId == subjectId).ToList();
            }

            var favs = new List<StatusFavoriteItemModel>();

            // An unrecognized type such as "x" enters neither branch, so an empty list is
            // returned.
            if (type == "ind" || type == "all")
            {
                var individualStatuses = statuses.Where(s => s.SubjectId == 2).ToList();
                // StatusIds and Statuses use the same predicate, so each favorite's ids and models
                // stay aligned.
                var individualFavorites = new List<StatusFavoriteItemModel>
                {
                    new StatusFavoriteItemModel {Id = 1, Title = "All", StatusIds = individualStatuses.Select(s => s.Id).ToArray(), Statuses = individualStatuses, BuiltIn = true, Version = 1, SubjectInternalRef = "ind"},
                    new StatusFavoriteItemModel {Id = 2, Title = "Active", StatusIds = individualStatuses.Where(s => s.InternalRef == "12").Select(s => s.Id).ToArray(), Statuses = individualStatuses.Where(s => s.InternalRef == "12").ToList(), BuiltIn = true, Version = 1, SubjectInternalRef = "ind"},
                };

                if (!showInactive)
                {
                    // Hiding inactive drops the "All" favorite, which relies on it being first in
                    // the list above.
                    individualFavorites.RemoveAt(0);
                }

                favs.AddRange(individualFavorites);
            }

            if (type == "ach" || type == "all")
            {
                // Open takes every active status and Closed every inactive one except InternalRef
                // "8"; Critical and Warning each pick one InternalRef. A status can appear in
                // several favorites.
                var achieevementStatuses = statuses.Where(s => s.SubjectId == 3).ToList();

                var achievementFavorites = new List<StatusFavoriteItemModel>
                {
                    new StatusFavoriteItemModel {Id = 2, Title = "Open", StatusIds = achieevementStatuses.Where(s => s.Active).Select(s => s.Id).ToArray(), Statuses = achieevementStatuses.Where(s => s.Active).ToList(), BuiltIn = true, Version = 1, SubjectInternalRef = "ach"},
                    new StatusFavoriteItemModel {Id = 3, Title = "Critical", StatusIds = achieevementStatuses.Where(s => s.InternalRef == "3").Select(s => s.Id).ToArray(), Statuses = achieevementStatuses.Where(s => s.InternalRef == "3").ToList(), BuiltIn = true, Version = 1, SubjectInternalRef = "ach"},
                    new StatusFavoriteItemModel {Id = 4, Title = "Closed", StatusIds = achieevementStatuses.Where(s => s.Active == false && s.InternalRef != "8").Select(s => s.Id).ToArray(), Statuses = achieevementStatuses.Where(s => s.Active == false && s.InternalRef != "8").ToList(), BuiltIn = true, Version = 1, SubjectInternalRef = "ach"},
                    new StatusFavoriteItemModel {Id = 7, Title = "Warning", StatusIds = achieevementStatuses.Where(s => s.InternalRef == "2").Select(s => s.Id).ToArray(), Statuses = achieevementStatuses.Where(s => s.InternalRef == "2").ToList(), BuiltIn = true, Version = 1, SubjectInternalRef = "ach"},
                };

                favs.AddRange(achievementFavorites);
            }

            return favs;
        }

        public ICollection<TypItemModel> GetCachedItemTypes()
        {
            // The factory loads every type with its subject, then maps and sorts in memory by
            // Order and then Title; whatever Cache.Get returns for the key is handed back as is.
            return Cache.Get("coreitem-itemtypes", () =>
            {
                var allTypes = Db.Set<REFType>().Include(t => t.Subject).ToList();
                return allTypes.Select(t => t.ToItemModel()).OrderBy(t => t.Order).ThenBy(t => t.Title).ToList();
            });
        }

        public ICollection<StaItemModel> GetCachedStatuses()
        {
            return Cache.Get("coreitem-statuses", () =>
            {
                // Same pattern as item types, loading each status's subject and item type before
                // mapping and sorting by Order then Title.
                var allStatuses = Db.Set<REFStatus>().Include(s => s.Subject).Include(s => s.ItemType).ToList();
                return allStatuses.Select(s => s.ToItemModel()).OrderBy(s => s.Order).ThenBy(s => s.Title).ToList();
            });
        }

        public ICollection<FilterDateRangeModel> GetDateRanges()
        {
            var account = this.AccountContext.Current;

            // Both settings are read on each call. Their strings are joined with a dash and passed
            // to Utils.GetFiscalYearRange, whose result gives the start at index 0 and the end at
            // index 1.
            var custom = Db.Set<REFSetting>().GetSetting<string>(x => x.AchStartDateDefault); // ex 07-01
            var custom2 = Db.Set<REFSetting>().GetSetting<string>(x => x.AchEndDateDefault); // ex 06-30

            var achRange = Utils.GetFiscalYearRange(custom + "-" + custom2);

            // Every range is relative to the current UTC date, not local time.
            var today = DateTime.UtcNow.Date;

            // Calendardate ranges
            var startThisMonth = new DateTime(today.Year, today.Month, 1);
            // Last day of the month is the first of next month minus one day; for February 2024
            // this gives 29 February.
            var endThisMonth = startThisMonth.AddMonths(1).AddDays(-1);

            // Quarter bounds follow the calendar month through GetQuarter; 15 May gives 1 April to
            // 30 June.
            var startThisQuarter = GetQuarterStart(today);
            var endThisQuarter = GetQuarterEnd(today);

            // Fiscal year ranges
            var startFY = achRange[0];
            var endFY = achRange[1];

            var startLastMonth = startThisMonth.AddMonths(-1);
            var endLastMonth = startThisMonth.AddDays(-1);
            // Previous quarter: when this quarter starts on 1 April, it runs from 1 January to 31
            // March.
            var startLastQuarter = startThisQuarter.AddMonths(-3);
            var endLastQuarter = startLastQuarter.AddMonths(3).AddDays(-1);
            // Year shifts keep month and day; AddYears turns 29 February into 28 February in a
            // non-leap year.
            var startLastFY = startFY.AddYears(-1);
            var endLastFY = endFY.AddYears(-1);

            // Next periods are built the same way; a quarter starting 1 October gives a next
            // quarter of 1 January to 31 March of the following year.
            var startNextMonth = startThisMonth.AddMonths(1);
            var endNextMonth = startNextMonth.AddMonths(1).AddDays(-1);
            var startNextQuarter = startThisQuarter.AddMonths(3);
            var endNextQuarter = startNextQuarter.AddMonths(3).AddDays(-1);
            var startNextFY = startFY.AddYears(1);
            var endNextFY = endFY.AddYears(1);

            // "Any" spans DateTime.MinValue to DateTime.MaxValue, so it covers every date.
            return new List<FilterDateRangeModel>
            {
                new FilterDateRangeModel { Id = 1, Title = "This Month", StartDate = startThisMonth, EndDate = endThisMonth },
                new FilterDateRangeModel { Id = 2, Title = "This Fiscal Quarter", StartDate = startThisQuarter, EndDate = endThisQuarter },
                new FilterDateRangeModel { Id = 3, Title = "This Fiscal Year", StartDate = startFY, EndDate = endFY },
                new FilterDateRangeModel { Id = 4, Title = "Last Month", StartDate = startLastMonth, EndDate = endLastMonth },
                new FilterDateRangeModel { Id = 5, Title = "Last Fiscal Quarter", StartDate = startLastQuarter, EndDate = endLastQuarter },
                new FilterDateRangeModel { Id = 6, Title = "Last Fiscal Year", StartDate = startLastFY, EndDate = endLastFY },
                new FilterDateRangeModel { Id = 7, Title = "Next Month", StartDate = startNextMonth, EndDate = endNextMonth },
                new FilterDateRangeModel { Id = 8, Title = "Next Fiscal Quarter", StartDate = startNextQuarter, EndDate = endNextQuarter },
                new FilterDateRangeModel { Id = 9, Title = "Next Fiscal Year", StartDate = startNextFY, EndDate = endNextFY },
                new FilterDateRangeModel { Id = 10, Title = "Any", StartDate = DateTime.MinValue, EndDate = DateTime.MaxValue },
            };
        }

        private DateTime GetQuarterStart(DateTime date)
        {
            // Quarter 2 gives (2 - 1) * 3 + 1 = 4, so the start is 1 April of the same year.
            var quarterStart = (GetQuarter(date) - 1) * 3 + 1;
            return new DateTime(date.Year, quarterStart, 1);
        }

        private DateTime GetQuarterEnd(DateTime date)
        {
            // Quarter start plus three months, minus one day: a start of 1 October gives 31
            // December.
            var quarterStart = GetQuarterStart(date);
            quarterStart = quarterStart.AddMonths(3);
            return quarterStart.AddDays(-1);
        }

        private int GetQuarter(DateTime date)
        {
            // Integer division maps months 1 to 3 to quarter 1, 4 to 6 to quarter 2, and so on;
            // May gives (5 + 2) / 3 = 2 and December gives 14 / 3 = 4.
            return (date.Month + 2) / 3;
        }

        public FiscalYearSettingsModel GetFiscalYearSettings()
        {
            var custom = Db.Set<REFSetting>().GetSetting<string>(x => x.AchStartDateDefault); // ex 07-01
            var custom2 = Db.Set<REFSetting>().GetSetting<string>(x => x.AchEndDateDefault); // ex 06-30

            // Same settings and joining as GetDateRanges, so "07-01" and "06-30" become
            // "07-01-06-30".
            var refCustFiscalYearRanges = Utils.GetFiscalYearRange(custom + "-" + custom2);

            return new FiscalYearSettingsModel()
            {
                StartDate = refCustFiscalYearRanges[0],
                EndDate = refCustFiscalYearRanges[1],
            };
        }

        public ICollection<SortOptionItemModel> GetSortOptions(string types = "ach", bool includeDisabled = false)
        {
            // Subject refs are compared in lower case. The Select runs after ToList, so the item
            // models are created only when ApplySortAvailability enumerates them.
            var sortOptions = Db.Set<REFSort>().AsNoTracking().Include(s => s.Subject).Where(s => s.Subject.InternalRef.ToLower() == types.ToLower()).ToList().Select(s => s.ToItemModel());

            // The priority sort depends on an account setting and the review sort on an account
            // feature; both are read on each call.
            var showPriorityField = Db.Set<REFSetting>().GetSetting<bool>(x => x.ShowPriorityField);
            var hasReviewFeature = this.AccountContext.Service.HasFeature((int)FeatureType.ReviewAchievements);

            return ApplySortAvailability(sortOptions, includeDisabled, showPriorityField, hasReviewFeature);
        }

        /// <summary>
        /// Static, with the setting and feature passed in as arguments, so it reads no database and
        /// works on any option list.
        /// </summary>
        public static List<SortOptionItemModel> ApplySortAvailability(IEnumerable<SortOptionItemModel> options, bool includeDisabled, bool showPriorityField, bool hasReviewFeature)
        {
            var available = new List<SortOptionItemModel>();
            // The approval sort is excluded before any other check, so includeDisabled never
            // brings it back.
            foreach (var opt in options.Where(s => s.InternalRef != ApprovalSortRef))
            {
                if ((opt.InternalRef == PrioritySortRef && !showPriorityField) ||
                    (opt.InternalRef == ReviewSortRef && !hasReviewFeature))
                {
                    // The iteration variable is a reference to the caller's item, so Active is
                    // changed on the objects that were passed in.
                    opt.Active = false;
                }
                // Example: with showPriorityField false the priority sort is deactivated and is
                // kept only when includeDisabled is true.
                if (includeDisabled || opt.Active)
                {
                    available.Add(opt);
                }
            }
            // Results are ordered by Title alone, whatever order the options arrived in.
            return available.OrderBy(s => s.Title).ToList();
        }

        public FilterFavoriteModel GetDefaultFavorite(FavoriteScope? scope = null, string category = null, ICollection<FilterFavoriteModel> favorites = null)
        {
            FilterFavoriteModel favMod = null;

            var account = this.AccountContext.Current;
            // Uses the account's own Id when positive; a proxy account otherwise uses its
            // non-proxy account's Id, and any other case falls back to 0.
            int accId = account.Id > 0 ? account.Id : (account.IsProxy) ? account.NonProxyAccount.Id : 0;

            // A null category means Achievements, which also decides which favorites are loaded
            // below.
            category = category ?? "Achievements";

            // A supplied list skips loading; otherwise Achievements loads achievement favorites
            // and any other category loads individual ones.
            var favs = favorites ?? (category == "Achievements" ? GetFavoritesAch() : GetFavoritesInd());

            // All default-favorite settings for the account are loaded in one query and then
            // searched in memory by the lambda below.
            var favSettings = Db.Set<AccountSetting>().Where(x => x.AccountId == accId && x.InternalRef.StartsWith("ach*fav-default-")).ToList();

            Func<FilterFavoriteModel, string, bool> getDefaultFav = (x, layout) =>
            {
                // Matches a favorite whose InternalId equals the Value stored under the given
                // layout key; when no setting exists for that key, the comparison is against null.
                return x.InternalId == favSettings.FirstOrDefault(fs => fs.InternalRef == layout)?.Value;
            };

            // Special handling for default favorite for the matrix / nested matrix options (need different defaults between them)
            if (null == favMod)
            {
                var defaultFavId = 0;
                var filteredFavs = favs.Where(x => x.Category == category);
                // Scope picks the setting key: Preview, Nested, Link and Network each have their
                // own, and null or any other scope uses the list key. In every case a stored
                // choice wins, then the first favorite of the category flagged Default.
                if (scope == FavoriteScope.Preview)
                {
                    defaultFavId = filteredFavs.FirstOrDefault(x => getDefaultFav(x, "ach*fav-default-preview"))?.Id ?? filteredFavs.FirstOrDefault(x => x.Default)?.Id ?? 0;
                }
                else if (scope == FavoriteScope.Nested)
                {
                    defaultFavId = filteredFavs.FirstOrDefault(x => getDefaultFav(x, "ach*fav-default-nested"))?.Id ?? filteredFavs.FirstOrDefault(x => x.Default)?.Id ?? 0;
                }
                else if (scope == FavoriteScope.Link)
                {
                    defaultFavId = filteredFavs.FirstOrDefault(x => getDefaultFav(x, "ach*fav-default-link"))?.Id ?? filteredFavs.FirstOrDefault(x => x.Default)?.Id ?? 0;
                }
                else if (scope == FavoriteScope.Network)
                {
                    defaultFavId = filteredFavs.FirstOrDefault(x => getDefaultFav(x, "ach*fav-default-network"))?.Id ?? filteredFavs.FirstOrDefault(x => x.Default)?.Id ?? 0;
                }
                else
                {
                    defaultFavId = filteredFavs.FirstOrDefault(x => getDefaultFav(x, "ach*fav-default-list"))?.Id ?? filteredFavs.FirstOrDefault(x => x.Default)?.Id ?? 0;
                }

                // 0 stands for no match, so a favorite whose Id is 0 is never chosen here; the id
                // is then looked up in the whole list, not only the category.
                if (defaultFavId != 0)
                {
                    favMod = favs.FirstOrDefault(x => x.Id == defaultFavId);
                }
            }

            // Fallback on = Server Default
            if (null == favMod)
            {
                // With no stored or Default favorite, the first favorite of any category is used.
                favMod = favs.FirstOrDefault();
            }

            if (null == favMod)
            {
                // Reached only when the favorites list is empty.
                throw new AttainException("Invalid configuration - no default favorite found.");
            }

            return favMod;
        }

        public ICollection<FilterSecondarySectionModel> GetSecondaryFiltersSectionModels(string types)
        {
            // Section Ids are matched against each option's Section value; "ind" gets one section,
            // and any other types gets the four achievement sections.
            var sections = types == "ind" ? new List<FilterSecondarySectionModel>
            {
                new FilterSecondarySectionModel {Id = 100, Title = "Individuals", Order = 1, Expanded = true, ShowAll = true},

            } : new List<FilterSecondarySectionModel>
            {
                new FilterSecondarySectionModel {Id = 1, Title = "Achievements", Order = 1, Expanded = true, ShowAll = true},
                new FilterSecondarySectionModel {Id = 4, Title = "Achievement Notifications", Order = 2, Expanded = true},
                new FilterSecondarySectionModel {Id = 2, Title = "Achievement Deliverables", Order = 3, Expanded = true},
                new FilterSecondarySectionModel {Id = 3, Title = "Achievement Indicators", Order = 4, Expanded = true},
            };

            // Options that are not FilterSecondaryOptionModel become null through the as cast and
            // are dropped.
            var options = (types == "ind" ? SecondaryOptions.FilterSecondaryIndividualsOptions.Select(o => o as FilterSecondaryOptionModel) :
                    SecondaryOptions.FilterSecondaryAchievementsOptions.Select(o => o as FilterSecondaryOptionModel)
                ).Where(o => o != null).ToList();

            foreach (var section in sections)
            {
                // Each section claims the options whose Section equals its Id and removes them
                // from the pool, so whatever remains matches no section.
                section.Options = options.Where(o => o.Section == section.Id).ToList();
                options.RemoveAll(o => o.Section == section.Id);
            }

            // Leftovers, such as achievement options with Section 5, go into an Other section that
            // sorts last through int.MaxValue.
            if (options.Count > 0)
            {
                sections.Add(new FilterSecondarySectionModel
                {
                    Id = 0,
                    Title = "Other",
                    Order = int.MaxValue,
                    Expanded = true,
                    Options = options
                });
            }

            // Sections that received no options are dropped, so an empty pool gives an empty
            // result.
            return sections.Where(s => s.Options.Count > 0).ToList();
        }

        public ICollection<FilterSecondaryOptionModel> GetSecondaryFiltersOptionModels(string types)
        {
            return (types == "ind" ? SecondaryOptions.FilterSecondaryIndividualsOptions.Select(o => o as FilterSecondaryOptionModel) :
                    SecondaryOptions.FilterSecondaryAchievementsOptions.Select(o => o as FilterSecondaryOptionModel))
                .Where(o => o != null).ToList();
        }

        private int SecondaryFilterCount(string query, string condition, string joins = null)
        {
            // @joins is replaced first, by an empty string when joins is null, and then
            // @condition; the resulting text goes to Utility.Security.SecondaryFilterCount as is.
            var finalQuery = query.Replace("@joins", joins ?? "").Replace("@condition", condition);
            return Utility.Security.SecondaryFilterCount(finalQuery);
        }

        public void SanitizeFilterModel(FilterModel filterModel)
        {
            if (null != filterModel.KeywordSearchOptions)
            {
                // Null entries are removed by assigning a new list; a null list is left null.
                filterModel.KeywordSearchOptions = filterModel.KeywordSearchOptions.Where(o => o != null).ToList();
            }
        }

        public FilterSecondaryActiveOptionsModel GetSecondaryFiltersActiveOptionsInd(FilterModel filter)
        {
            // Selected ids are kept only when they are known individual options; a null selection
            // counts as nothing selected, so every option moves to the others list.
            var indActiveSecondaryOptions = FilterSecondaryIndOptions.Where(opt => filter.SelectedSecondaryFiltersOptionIds?.Contains(opt) ?? false).ToList();
            var indActiveSecondaryOptionsOthers = FilterSecondaryIndOptions.Where(opt => !indActiveSecondaryOptions.Any(sf => sf == opt)).ToList();

            var queryInd = Utility.Security.IndSecondaryFilterQuery(filter);

            var secondaryExtraFilters = new List<int>();
            foreach (var opt in indActiveSecondaryOptionsOthers)
            {
                // Only this option is probed: the count query joins through CORAchToInd with
                // RoleId 3 to achievements and their open statuses, and counts rows where no open
                // status was found. The option is added when that count is above zero.
                if (opt == SecondaryFilterId.IndNoActiveAchievements)
                {
                    if (SecondaryFilterCount(
                        queryInd,
                        "achStatusOpen.Id IS NULL",
                        @"LEFT JOIN CORAchToInd own ON own.IndId = list.IndId AND own.RoleId = 3
                             LEFT JOIN CORAch a ON a.Id = own.AchId
                             LEFT JOIN REFStatus achStatusOpen ON achStatusOpen.Id = a.StatusId AND achStatusOpen.[Open] = 1") > 0)
                    {
                        secondaryExtraFilters.Add(opt);
                    }
                }
            }

            // Union drops duplicates and puts the selected ids before the probed ones.
            var activeOptionIds = indActiveSecondaryOptions.Union(secondaryExtraFilters).ToArray();

            return new FilterSecondaryActiveOptionsModel
            {
                SecondaryActiveOptionsIds = activeOptionIds
            };
        }

        public FilterSecondaryActiveOptionsModel GetSecondaryFiltersStaticOptions(string types)
        {
            var model = new FilterSecondaryActiveOptionsModel();

            // Every known option id of the subject is returned, regardless of any filter.
            model.SecondaryActiveOptionsIds = types == "ind" ? FilterSecondaryIndOptions.ToArray() : FilterSecondaryAchOptions.ToArray();
            // Type ids come from active types whose subject InternalRef equals types exactly.
            model.SecondaryActiveTypesIds = Db.Set<REFType>().Include(t => t.Subject).Where(t => t.Subject.InternalRef == types && t.Active).Select(x => x.Id).ToArray();

            return model;
        }

        public ICollection<IdTitleModel> GetKeywordSearchOptions()
        {
            // Title is always offered.
            var options = new List<IdTitleModel>
            {
                new IdTitleModel { Id = 1, Title = "Title" }
            };

            //only available option for individual for now is title
            var types = Db.Set<REFType>().Where(t => t.Active && t.SubjectId == 3).ToList();// only want ach subject

            if (types.Any())
            {
                // Each extra option appears when at least one active type of subject 3 has the
                // matching option set to anything but OFF; with no such types, only Title is
                // returned.
                if (types.Any(t => t.DeliverableOption != BaseOptions.OFF))
                {
                    options.Add(new IdTitleModel { Id = 2, Title = "Deliverable" });
                }

                if (types.Any(t => t.IndicatorOption != BaseOptions.OFF))
                {
                    options.Add(new IdTitleModel { Id = 3, Title = "Indicator" });
                }
                if (types.Any(t => t.TargetOption != BaseOptions.OFF))
                {
                    options.Add(new IdTitleModel { Id = 4, Title = "Deliverable Target" });
                }
            }

            return options;
        }
    }
}
