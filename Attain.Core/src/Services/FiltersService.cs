/*
 * Builds the filter option sets and resolved filters for the individuals and achievements views,
 * and hands out several filter reference lists that come straight from Utility.Filters.
 * GetFilterOptions sends each category to its own builder. Each builder starts from a cached
 * FilterOptionsModel whose key combines subject and layout scope, then refines it for the current
 * account. The achievements builder runs six refinement actions in parallel through DoWorkAsync,
 * which carries the caller's account context onto pool threads, and blocks until all of them
 * finish. GetFilterForFavoriteOrOptions builds those options first, then maps a base64 JSON custom
 * filter or a saved favorite onto them. The Async variants wrap the synchronous results in
 * Task.FromResult.
 */
using System.Diagnostics;
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Services;
using Attain.Core.Contract.Extensions;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.EntityFrameworkCore;

namespace Attain.Core.Services
{
    /// <summary>
    /// This service performs various filter related operations - retrieval, modification, execution, save operations - all
    /// are implemented in this service.
    /// </summary>
    /// <seealso cref="IFiltersService" />
    [ServiceFilter]
    [ServiceExport(typeof(IFiltersService), typeof(ICoreService))]
    public class FiltersService : CoreService, IFiltersService
    {
        // ----------------------------------------------------------------------------------------------------------------
        // CTOR
        // ----------------------------------------------------------------------------------------------------------------
        public FiltersService(CoreDependencies coreDependencies) : base(coreDependencies) { }

        // ----------------------------------------------------------------------------------------------------------------
        // INTERFACE IMPLEMENTATIONS
        // ----------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Handles favorites but user navigation limitation
        /// </summary>
        /// <param name="fav">Item favorite id</param>
        /// <param name="custom">Filter Options combined into one base64 encoded string</param>
        /// <param name="layoutRef">Ref layout to apply</param>
        /// <returns>Filter model data</returns>
        [LogBefore("get filter for favorite '{fav}' or custom filter options '{custom}' in '{layoutRef}' layout")]
        public async Task<FilterModel> GetFilterForFavoriteOrOptionsAsync(int fav, string custom, string layoutRef, string category)
            => await Task.FromResult(GetFilterForFavoriteOrOptions(fav, custom, layoutRef, category));

        // get filter date range points
        [LogBefore("get filter date range points")]
        public ICollection<FilterRangePointModel> GetRangePoints() => Utility.Filters.GetRangePoints(false);

        // get filter date range favorites
        [LogBefore("get filter date range favorites")]
        public ICollection<FilterRangeFavoriteModel> GetRangeFavorites() => Utility.Filters.GetRangeFavorites("ach");

        // get filter date ranges
        public ICollection<FilterDateRangeModel> GetDateRanges()
        {
            // This is the timing pattern used throughout the class: an info log, then a Stopwatch
            // around the Utility call, then TraceApi records the elapsed time under the class and
            // method name.
            Log.Info("Requested to get filter date ranges.");
            var sw = new Stopwatch();
            sw.Start();
            var result = Utility.Filters.GetDateRanges();
            sw.Stop();
            Log.TraceApi(Utils.GetClassName(), Utils.GetMethodName(), sw.Elapsed);
            return result;
        }

        // get filter options for individuals
        private FilterOptionsModel GetFilterOptionsInd(string layoutRef)
        {
            Log.Info("Requested to get filter options for individuals.");
            var sw = new Stopwatch();
            sw.Start();

            // The account is read here because the dependents query below filters on its
            // IndividualId.
            var acc = AccountContext.Current;
            var cat = "Individuals";
            var types = "ind";
            // Individuals are matched by SubjectId 2, so only statuses with that SubjectId reach
            // the options.
            var subjectId = 2;
            var favScope = GetFavScopeFromLayoutRef(layoutRef);
            var statuses = Utility.Filters.GetCachedStatuses().Where(s => (types == null || s.SubjectId == subjectId)).ToList();

            // The key joins subject and scope, e.g. "filter-options-ind-Matrix", so each layout
            // scope has its own cached entry; the delegate builds the model from favorites and
            // Utility.Filters lists.
            var fo = Cache.Get<FilterOptionsModel>("filter-options-" + types + "-" + favScope, () =>
            {
                // The false argument keeps only active favorites for individuals, whereas the
                // achievements builder asks for inactive ones too.
                var favorites = GetFavorites("ind", favScope, false);
                var defaultFavorite = GetDefaultFavorite(favScope, cat, favorites);

                return new FilterOptionsModel()
                {
                    Favorites = favorites,
                    DefaultFavorite = defaultFavorite,
                    RangePoints = Utility.Filters.GetRangePoints(false),
                    RangeFavorites = Utility.Filters.GetRangeFavorites(types),
                    StatusFavorites = Utility.Filters.GetStatusFavorites(types),
                    Statuses = statuses.Where(s => s.Enabled).ToList(),
                    SortOptions = Utility.Filters.GetSortOptions(types),
                    SecondarySections = Utility.Filters.GetSecondaryFiltersSectionModels(types),
                    SecondaryOptions = Utility.Filters.GetSecondaryFiltersOptionModels(types)
                };
            });

            var dependents = Db.Set<CORIndToInd>().Count(x => x.ParentId == acc.IndividualId &&
                                                                x.Child.Status.Open &&
                                                                x.RoleId == 5) > 0;

            // The default favorite is picked again on every call, and only among active favorites,
            // so a default that has since become inactive is not offered.
            var activeFavorites = fo.Favorites.Where(x => x.Active).ToList();
            fo.DefaultFavorite = GetDefaultFavorite(favScope, cat, activeFavorites);

            sw.Stop();
            Log.TraceApi(Utils.GetClassName(), Utils.GetMethodName(), sw.Elapsed);
            return fo;
        }

        // indicate which filter scope we need based on the layout
        private FavoriteScope GetFavScopeFromLayoutRef(string layoutRef)
        {
            // A trailing "2" marks a second variant of a layout and is stripped before matching,
            // e.g. "matrix2" becomes "matrix" and maps to FavoriteScope.Matrix.
            if (layoutRef != null && layoutRef.EndsWith("2"))
                layoutRef = layoutRef[0..^1];

            // Any other value, including null, "card" or an empty string, falls to
            // FavoriteScope.Undefined.
            return layoutRef switch
            {
                "preview" => FavoriteScope.Preview,
                "nested" => FavoriteScope.Nested,
                "graphical" => FavoriteScope.Rgraph,
                "matrix" => FavoriteScope.Matrix,
                "link" => FavoriteScope.Link,
                "network" => FavoriteScope.Network,
                _ => FavoriteScope.Undefined
            };
        }

        // do work
        private Task<int> DoWorkAsync(FilterOptionsModel filterOptions, Action<FilterOptionsModel> action)
        {
            // Both arguments are checked on the calling thread, so a null fails at once with
            // ArgumentNullException instead of surfacing later through the task.
            ArgumentNullException.ThrowIfNull(filterOptions, nameof(filterOptions));
            ArgumentNullException.ThrowIfNull(action, nameof(action));


            // The caller's account is captured before Task.Run. On the pool thread,
            // AccountContext.Current may be null; in that case the captured account is set, so the
            // action's account-dependent calls such as HasFeature and Security lookups see the
            // caller's account.
            var acc = AccountContext.Current;
            var task = Task.Run(() =>
            {
                if (AccountContext.Current == null)
                {
                    AccountContext.Service.Set(acc);
                }

                action(filterOptions);
                // Task.Run with a Task-returning lambda unwraps to a Task<int>, which completes
                // when the action ends or faults; the 0 only signals completion.
                return Task.FromResult(0);
            });

            return task;
        }

        // get filter options for achievements
        private FilterOptionsModel GetFilterOptionsAch(string layoutRef)
        {
            Log.Info("Requested to get filter options for achievements.");
            var sw = new Stopwatch();
            sw.Start();

            var acc = AccountContext.Current;
            var cat = "Achievements";
            var types = "ach";
            // Achievements are matched by SubjectId 3 for both statuses and item types.
            var subjectId = 3;
            var favScope = GetFavScopeFromLayoutRef(layoutRef);
            var statuses = Utility.Filters.GetCachedStatuses().Where(s => (types == null || s.SubjectId == subjectId)).ToList();
            var itemTypes = Utility.Filters.GetCachedItemTypes().Where(t => (types == null | t.SubjectId == subjectId)).ToList();

            //  1. start by pulling cache based filter data (options that don't require DB)
            var filterOptions = Cache.Get("filter-options-" + types + "-" + favScope, () =>
            {
                // Unlike individuals, achievements include inactive favorites in the cached list;
                // the last parallel action below picks the default from the active ones only.
                var favorites = GetFavorites("ach", favScope, true);
                var defaultFavorite = GetDefaultFavorite(favScope, cat, favorites);

                return new FilterOptionsModel()
                {
                    Favorites = favorites,
                    DefaultFavorite = defaultFavorite,
                    RangePoints = Utility.Filters.GetRangePoints(false),
                    RangeFavorites = Utility.Filters.GetRangeFavorites(types),
                    StatusFavorites = Utility.Filters.GetStatusFavorites(types),
                    Statuses = statuses.Where(s => s.Enabled).ToList(),
                    Types = itemTypes.ToList(),
                    RangeRoles = [],
                    SortOptions = Utility.Filters.GetSortOptions(types),
                    FiscalYearSettings = Utility.Filters.GetFiscalYearSettings(),
                    SecondarySections = Utility.Filters.GetSecondaryFiltersSectionModels(types),
                    SecondaryOptions = Utility.Filters.GetSecondaryFiltersOptionModels(types),
                    KeywordSearchOptions = Utility.Filters.GetKeywordSearchOptions()
                };
            });


            // All six actions receive the same filterOptions instance and each writes its own
            // properties. Wait blocks until every one has finished; an exception in any action is
            // rethrown here wrapped in an AggregateException.
            Task.WhenAll(new Task[]
            {
                DoWorkAsync(filterOptions, fo =>
                {
                    // date ranges
                    fo.DateRanges = Utility.Filters.GetDateRanges();
                    // Fiscal year settings are already set when the cached model is built; they
                    // are read again here on every call, together with the date ranges.
                    fo.FiscalYearSettings = Utility.Filters.GetFiscalYearSettings();

                    // set any favorites saved date range using current information
                    foreach (var favorite in fo.Favorites.Where(f => f.DateRange != null))
                    {
                        // Each favorite's saved date range is swapped for the current range with
                        // the same Id, so its dates follow the present definition, e.g. saved
                        // range Id 4 takes the dates current range 4 now has; if no range matches,
                        // the saved one is kept.
                        favorite.DateRange = fo.DateRanges.FirstOrDefault(dr => dr.Id == favorite.DateRange.Id) ?? favorite.DateRange;
                    }
                }),
                
                // if S3  planning then copy to the filter options 
                DoWorkAsync(filterOptions, fo =>
                {
                    // Planning sections and options are filled only when the account has the
                    // ReviewAchievements feature; otherwise those properties are not set by this
                    // action.
                    if (AccountContext.Service.HasFeature((int)FeatureType.ReviewAchievements))
                    {
                        filterOptions.PlanningSections = Utility.Review.GetPlanningFiltersSectionModels();
                        filterOptions.PlanningOptions = Utility.Review.GetPlanningFiltersOptionModels();
                    }
                }),

                // filter options
                DoWorkAsync(filterOptions, fo =>
                 {
                     // status
                     var availableStatusIds = !acc.IsAdmin ?
                                                Utility.Security.AchUniqueProperties("StatusId", null, false).Select(x => x.Value) :
                                                [.. Db.Set<CORAch>().Select(x => x.StatusId).Distinct()];

                     // Non-admins get status ids from Utility.Security.AchUniqueProperties, admins
                     // get every distinct StatusId in the CORAch table. A status is kept when it
                     // is enabled or in that set, and any status with InternalRef "8" is dropped.
                     // For example, a disabled status that some achievement still uses is kept,
                     // while an enabled status with InternalRef "8" is not.
                     filterOptions.Statuses = [.. statuses.Where(x => (x.Enabled || availableStatusIds.Contains(x.Id))
                                                                      && x.InternalRef != "8")];

                     // Status favorites are rebuilt against the narrowed status list, with
                     // inactive ones included.
                     filterOptions.StatusFavorites = GetStatusFavorites(types, true, filterOptions.Statuses);
                 }),

                // types
                DoWorkAsync(filterOptions, fo =>
                 {
                     // Only item types used by at least one achievement row are offered.
                     var availableTypeIds = Db.Set<CORAch>().Select(x => x.TypeId).Distinct().ToList();
                     filterOptions.Types = [.. itemTypes.Where(x => availableTypeIds.Contains(x.Id))];
                 }),

                // priorities
                DoWorkAsync(filterOptions, fo =>
                 {
                     // Priorities are derived from the distinct Priority values stored on
                     // achievements through the GetPrioritiesFromValues extension.
                     var availablePriorityValues = Db.Set<CORAch>().Select(x => x.Priority).Distinct().ToList();
                     filterOptions.Priorities = availablePriorityValues.GetPrioritiesFromValues();
                 }),

                // favorite selected
                DoWorkAsync(filterOptions, fo =>
                {
                    // This uses Favorites after the cache step, which for achievements still
                    // contains inactive favorites, so filtering to Active here keeps the default
                    // among usable favorites.
                    var activeFavorites = filterOptions.Favorites.Where(x => x.Active).ToList();
                    filterOptions.DefaultFavorite = GetDefaultFavorite(favScope, cat, activeFavorites);
                })
            }).Wait();

            // dependents - if S2 admin
            var dependents = Db.Set<CORIndToInd>().Count(x => x.ParentId == acc.IndividualId &&
                                                                x.Child.Status.Open &&
                                                                x.RoleId == 5) > 0;

            sw.Stop();
            Log.TraceApi(Utils.GetClassName(), Utils.GetMethodName(), sw.Elapsed);
            // The returned model is the instance obtained from Cache.Get, with the parallel
            // actions' assignments applied to it.
            return filterOptions;
        }

        /// <summary>
        /// Get filter options for given subject - preview, card, nested, graphical or matrix and favScope
        /// </summary>
        /// <param name="category">Category - <see cref="Categories" /> - ex: Individuals or Achievements</param>
        /// <param name="layoutRef">Which layout ref - ex: card, graphical</param>
        /// <returns><see cref="FilterOptionsModel" /></returns>
        [LogBefore("get filter options for category '{category}' in layout '{layoutRef}'")]
        public async Task<FilterOptionsModel> GetFilterOptionsAsync(string category, string layoutRef)
            => await Task.FromResult(GetFilterOptions(category, layoutRef));

        /// <summary>
        /// Get filter options for given subject in model format for various tasks like delete categories, customized options.
        /// </summary>
        /// <param name="category">Category - <see cref="Categories" /> - ex: Individuals or Achievements</param>
        /// <param name="layoutRef">Which layout ref - ex: card, graphical</param>
        /// <returns><see cref="FilterOptionsModel" /></returns>
        [LogBefore("get filter options for category '{category}' in layout '{layoutRef}")]
        public FilterOptionsModel GetFilterOptions(string category, string layoutRef)
        {
            // Only Categories.Individuals and Categories.Achievements are handled; any other
            // value, including null, throws.
            if (category == Categories.Individuals)
                return GetFilterOptionsInd(layoutRef);
            else if (category == Categories.Achievements)
                return GetFilterOptionsAch(layoutRef);
            else
                throw new Exception("Wrong category given in GetFilterOptions.");
        }

        /// <summary>
        /// Gets the filter status favorites for given subject.
        /// </summary>
        /// <param name="type">Subject</param>
        /// <param name="showInactive">If true include inactive ones else active ones.</param>
        /// <param name="statuses">Limit to given statuses or all statuses if null</param>
        /// <returns><see cref="StatusFavoriteItemModel" /> collection</returns>
        public ICollection<StatusFavoriteItemModel> GetStatusFavorites(string type = Const.Ach, bool showInactive = true, ICollection<StaItemModel> statuses = null)
        {
            Log.Info("Requested to get filter status favorites.");
            var sw = new Stopwatch();
            sw.Start();
            // The statuses argument is passed through unchanged; null leaves the choice of
            // statuses to Utility.Filters.
            var result = Utility.Filters.GetStatusFavorites(type, showInactive, statuses);
            sw.Stop();
            Log.TraceApi(Utils.GetClassName(), Utils.GetMethodName(), sw.Elapsed);
            return result;
        }

        // clean search favorites
        private void CleanSearchFavorite(FilterFavoriteModel fav)
        {
            fav.Statuses = fav.Statuses.Where(x => x.InternalRef != "8").ToList();
        }

        /// <summary>
        /// Get filter favorites for FilterOptionsModel with given scope.
        /// </summary>
        /// <param name="subject">Subject - ex: ach or ind</param>
        /// <param name="scope">Which scope - ex: card, graphical</param>
        /// <param name="includeInactive">If true include inactive favorites</param>
        /// <returns><see cref="FilterFavoriteModel" /> collection</returns>
        [LogBefore("get filter favorites for '{subject}' in '{scope}' scope, including inactive: {includeInactive}")]
        public async Task<ICollection<FilterFavoriteModel>> GetFavoritesAsync(string subject, FavoriteScope scope = FavoriteScope.Undefined,bool includeInactive=false) 
            => await Task.FromResult(GetFavorites(subject, scope, includeInactive));

        /// <summary>
        /// Get filter favorites for FilterOptionsModel with given scope.
        /// </summary>
        /// <param name="subject">Subject - ex: ach or ind</param>
        /// <param name="scope">Which scope - ex: card, graphical</param>
        /// <param name="includeInactive">If true include inactive favorites</param>
        /// <returns><see cref="FilterFavoriteModel" /> collection</returns>
        [LogBefore("get filter favorited for '{subject}' in '{scope}' scope, including inactive: {includeInactive}")]
        public ICollection<FilterFavoriteModel> GetFavorites(string subject, FavoriteScope scope = FavoriteScope.Undefined, bool includeInactive = false)
        {
            // Subject must equal Const.Ach or Const.Ind, otherwise an exception is thrown. With
            // includeInactive false, only favorites whose Active flag is set are returned.
            if (subject == Const.Ach)
            {
                return [.. Utility.Filters.GetFavoritesAch(scope).Where(x => (includeInactive || x.Active))];
            }
            else if (subject == Const.Ind)
            {
                return [.. Utility.Filters.GetFavoritesInd(scope).Where(x => (includeInactive || x.Active))];
            }
            throw new Exception("Wrong subject given in GetFavorites.");
        }

        /// <summary>
        /// Gets all filter favorites.
        /// </summary>
        /// <returns><see cref="FilterFavoriteModel" /> collection </returns>
        [LogBefore("get all filter favorites")]
        public async Task<ICollection<FilterFavoriteModel>> GetFavoritesAll()
            => await Task.FromResult(Utility.Filters.GetFavoritesAch().Concat(Utility.Filters.GetFavoritesInd()).ToList());

        // find default favorite
        private FilterFavoriteModel GetDefaultFavorite(FavoriteScope? scope, string category = null, ICollection<FilterFavoriteModel> favorites = null)
        {
            Log.Info("Requested to get default favorite.");
            var sw = new Stopwatch();
            sw.Start();
            // Utility.Filters chooses the default for the scope and category, from the given
            // favorites when a list is passed.
            var result = Utility.Filters.GetDefaultFavorite(scope, category, favorites);
            sw.Stop();
            Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
            return result;
        }

        /// <summary>
        /// Gets the secondary filters active options.
        /// </summary>
        /// <param name="subject">Subject</param>
        /// <param name="filter">Filter</param>
        /// <returns><see cref="FilterSecondaryActiveOptionsModel" /></returns>
        [LogBefore("get secondary filters for '{subject}'")]
        public async Task<FilterSecondaryActiveOptionsModel> GetSecondaryFiltersActiveOptionsAsync(string subject, FilterModel filter)
            => await Task.FromResult(GetSecondaryFiltersActiveOptions(subject, filter));

        /// <summary>
        /// Gets the secondary filters active options.
        /// </summary>
        /// <param name="subject">Subject</param>
        /// <param name="filter">Filter</param>
        /// <returns><see cref="FilterSecondaryActiveOptionsModel" /></returns>
        [LogBefore("get secondary filters for '{subject}'")]
        public FilterSecondaryActiveOptionsModel GetSecondaryFiltersActiveOptions(string subject, FilterModel filter)
        {
            // The StaticSecondaryFilters setting is read from REFSetting on every call and only
            // affects the achievements branch.
            var bStaticSecondaryFilters = Db.Set<REFSetting>().GetSetting<bool>(x => x.StaticSecondaryFilters);
            // The filter is sanitized before branching, so every path below works on the sanitized
            // model.
            Utility.Filters.SanitizeFilterModel(filter);
            // Individuals always use their own option builder. Achievements use the static option
            // set when the setting is on, and otherwise options computed by Utility.Security from
            // the filter.
            if (subject == "ind")
                return Utility.Filters.GetSecondaryFiltersActiveOptionsInd(filter);
            else if (bStaticSecondaryFilters)
                return Utility.Filters.GetSecondaryFiltersStaticOptions(Const.Ach);
            else
                return Utility.Security.DynamicSecondaryFilters(filter);
        }

        /// <summary>
        /// Handles favorites but user navigation limitation
        /// </summary>
        /// <param name="fav">Item favorite id</param>
        /// <param name="custom">Filter Options combined into one base64 encoded string</param>
        /// <param name="layoutRef">Ref layout to apply</param>
        /// <returns>Filter model data</returns>
        [LogBefore("filters favorite '{fav}' or custom filter options '{custom}' in '{layoutRef}' layout")]
        public FilterModel GetFilterForFavoriteOrOptions(int fav, string custom, string layoutRef, string category)
        {
            FilterModel filter = null;
            // Options are built first because both the custom and the favorite path map ids onto
            // them, e.g. status ids onto filterOptions.Statuses.
            var filterOptions = GetFilterOptions(category, layoutRef);

            // A non-blank custom string takes precedence. If it yields null, because of a version
            // other than 7 or a parse error, the favorite id is used instead.
            if (!String.IsNullOrWhiteSpace(custom))
                filter = GetFilterModelFromCustomString(filterOptions, custom);

            // When custom is absent or yields null, the favorite with Id fav is used, or the
            // options' default favorite when none matches.
            if (filter == null)
                filter = GetFilterModelFromFilterFavorite(filterOptions, fav, category);
            
            return filter;
        }

        // get filter model from custom query parameter
        private FilterModel GetFilterModelFromCustomString(FilterOptionsModel filterOptions, string custom)
        {
            // The custom string is base64 of UTF-8 JSON. Decoding happens before the try block
            // below, so malformed base64 raises FormatException to the caller instead of returning
            // null.
            var b64 = Convert.FromBase64String(custom);
            var b64str = System.Text.Encoding.UTF8.GetString(b64);
            // The JSON is read dynamically; the properties used are short keys such as v, rp, at,
            // st, pr, ow, sd, ed, ks, so, sf, pf, de and ii.
            dynamic parsed = JsonConvert.DeserializeObject(b64str);

            // only version 7 of the custom filter format is handled
            if (parsed.v != 7)
            {
                // Any value of v other than 7 makes this return null, which sends the caller to
                // the favorite path.
                return null;
            }

            // handle it as a formal search
            try
            {
                // Each element of rp is an int array read as [rangePointId, level, selectedFlag];
                // rx keeps only entries whose flag is 1. For example, rp [[3,2,1],[5,0,0]] gives
                // rx [[3,2,1]], so range point 3 is selected at level 2 and point 5 is unselected.
                var favorites = ((JArray)parsed.rp).Select(i => ((JArray)i).Select(j => (int)j).ToArray());
                var rx = favorites.Where(i => i[2] == 1).ToArray();
                // The at key is optional, and a missing one gives an empty list of types. The st,
                // pr and ow keys are cast without a fallback, so a missing one throws and is
                // caught below.
                var at = (((JArray)parsed?.at) ?? new JArray()).Select(i => (int)i).ToArray();
                var st = ((JArray)parsed.st).Select(i => (int)i).ToArray();
                var pr = ((JArray)parsed.pr).Select(i => (int)i).ToArray();
                var ow = ((JArray)parsed.ow).Select(i => (int)i).ToArray();

                // Missing sd gives default(DateTime), which is DateTime.MinValue, and missing ed
                // gives DateTime.MaxValue. Together they leave the date span open on that side.
                var fav = new FilterModel()
                {
                    StartDate = parsed.sd != null ? (DateTime?)parsed.sd : default(DateTime),
                    EndDate = parsed.ed != null ? (DateTime?)parsed.ed : DateTime.MaxValue,
                    KeywordSearch = (string)(parsed?.ks ?? ""),
                    Types = filterOptions.Types?.Where(t => at.Contains(t.Id)).ToList(),
                    RangePoints = filterOptions.RangePoints.Select(rp => {
                                            // Each range point model from the options is modified
                                            // in place. Points absent from rx are unselected and
                                            // keep their current Level.
                                            rp.Selected = rx.Any(r => r[0] == rp.Id);
                                            rp.Level = rx.Any(r => r[0] == rp.Id) ? rx.FirstOrDefault(r => r[0] == rp.Id)[1] : rp.Level;
                                            return rp;
                                        }).ToList(),
                    SortOption = filterOptions.SortOptions.FirstOrDefault(so => so.Id == (int)parsed.so),
                    Statuses = filterOptions.Statuses.Where(ss => st.Contains(ss.Id)).ToList(),
                    SelectedSecondaryFiltersOptionIds = ((JArray)parsed?.sf)?.Select(i => (int)i).ToArray() ?? [],
                    SelectedPlanningFiltersOptionIds = ((JArray)parsed?.pf)?.Select(i => (int)i).ToArray() ?? [],
                    Priorities = filterOptions.Priorities?.Where(p => pr.Contains(p.Id)).ToList(),
                    Deleted = ((bool?)parsed?.de) ?? false,
                    InactiveIndividuals = ((bool?)parsed?.ii) ?? false,
                    Owners = ow.Length > 0 ? ow.Select(id => new IndBasicModel
                    {
                        Id = id
                    }).ToList() : default
                };

                // Statuses, types and priorities contain only ids that also exist in the options,
                // so ids from the string with no match are dropped.
                return fav;
            }
            catch (Exception ex)
            {
                // Any failure while mapping the parsed values is logged and turned into null, so
                // the caller falls back to the favorite path.
                Log.Error(ex, "Error deserializing custom filters from URI string: " + ex.Message);
                return null;
            }
        }

        // get filter model from filter favorite
        private FilterModel GetFilterModelFromFilterFavorite(FilterOptionsModel filterOptions, int fav, string category)
        {
            category?.ToLower().Substring(0, 3);
            // An unknown fav id, e.g. 0, falls back to the options' DefaultFavorite.
            var favorite = filterOptions.Favorites.FirstOrDefault(f => f.Id == fav) ?? filterOptions.DefaultFavorite;

            var filter = new FilterModel()
            {
                KeywordSearch = "",
                SortOption = filterOptions.SortOptions.FirstOrDefault(x => x.Default),
                Types = favorite.Types,
                StartDate = favorite.DateRange?.StartDate ?? DateTime.MinValue,
                EndDate = favorite.DateRange?.EndDate ?? DateTime.MaxValue,
                // a favorite of this version names no statuses or range points (REFFavorite holds only its flags): none are selected
                Statuses = (favorite.Statuses ?? []).Where(s => filterOptions.Statuses.Any(fos => s.Id == fos.Id)).ToList(),
                RangePoints = filterOptions.RangePoints.Select(rp => {
                    // RangePointIdsWithLevels entries are read as [rangePointId, level]. For
                    // example, [[3,2]] selects point 3 at level 2 and unselects every other point.
                    // A null list leaves all points unselected with their levels unchanged.
                    rp.Selected = favorite.RangePointIdsWithLevels?.Any(r => r[0] == rp.Id) ?? false;
                    rp.Level = rp.Selected ? favorite.RangePointIdsWithLevels.FirstOrDefault(r => r[0] == rp.Id)[1] : rp.Level;
                    return rp;
                }).ToList(),
                SelectedSecondaryFiltersOptionIds = favorite.SecondaryFiltersOptionIds,
                SelectedPlanningFiltersOptionIds = favorite.PlanningFiltersOptionIds,
                Deleted = false,
                InactiveIndividuals = false
            };

            // Keyword search is empty and the sort is the option flagged Default. Deleted and
            // InactiveIndividuals are false whatever the favorite holds.
            return filter;
        }
    }
}
