/*
 * Builds the home-page sections for the current account as nested section, category and tile
 * models. GetSectionsLatest builds a single recent-activity section from two queries, one for
 * achievements and one for notes, each looking back 365 days. GetSections first resolves the
 * current individual, their manager and report links, the status sets and the fiscal year. It then
 * runs fourteen counter queries in parallel and turns their results into counter, action and
 * layout tiles. Every parallel query goes through DoWorkAsync, which carries the caller's account
 * onto the worker thread, writes one field of a shared HomeCounters and records a timing entry.
 * Both builders block until all workers finish, log every stage's duration in one line, and link
 * counter tiles to list pages, appending a favorite id when one exists.
 */
using Attain.Contract;
using Attain.Contract.Dtos;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Attain.Core.Utility;

/// <summary>
/// HomeUtilityService Class (services that serve data for the home section of the application)
/// </summary>
[ServiceExport(typeof(IHomeUtilityService), typeof(IUtilityService))]

public class HomeUtilityService : UtilityService, IHomeUtilityService
{

    /// <summary>
    /// The constructor only hands the dependencies to UtilityService; this class keeps no state of
    /// its own between calls.
    /// </summary>
    public HomeUtilityService(
        CoreDependencies coreDependencies) : base(coreDependencies) {

    }

    #region Get Sections

    /// <summary>
    /// Get all informational data shown on the home page for the logged on user.
    /// Other than the widgets, this data does not relies on current filters. 
    /// Example: the latest n achievements worked on, requests, notifications, etc.; these ARE NOT filter dependent.
    /// They are a snapshot of the applications data, nothing else.
    /// </summary>
    /// <returns></returns>
    [LogBefore("get home sections latest")]
    public async Task<ICollection<HomeSectionModel>> GetSectionsLatestAsync()
    {
        // GetSectionsLatest runs to completion on the calling thread before Task.FromResult wraps
        // its result, so the returned task is already finished and the caller's thread is blocked
        // while the workers inside run.
        return await Task.FromResult(GetSectionsLatest());
    }

    /// <summary>
    /// Get all the widget data shown on the home page for the logged on user.
    /// Counters and basic data are refreshed from the applications data namely, changing statuses or actions on achievements, etc.
    /// The section should reflect the latest state available from the database but not be affected by current filters.
    /// </summary>
    /// <returns></returns>
    [LogBefore("get home sections")]
    public async Task<ICollection<HomeSectionModel>> GetSectionsAsync()
    {
        // As with the latest sections, the full synchronous build, including the blocking wait on
        // fourteen workers, happens before this task is returned.
        return await Task.FromResult(GetSections());
    }

    /// <summary>
    /// Get all informational data shown on the home page for the logged on user.
    /// Other than the widgets, this data does not relies on current filters. 
    /// Example: the latest n achievements worked on, requests, notifications, etc.; these ARE NOT filter dependent.
    /// They are a snapshot of the applications data, nothing else.
    /// </summary>
    /// <returns></returns>
    public ICollection<HomeSectionModel> GetSectionsLatest()
    {
        // One stopwatch is restarted after every stage, so each figure appended to sectionLog
        // covers only that stage; all figures go out together in a single Log.Info call at the
        // end.
        Stopwatch sw = new();
        sw.Start();
        string sectionLog = "";

        #region Setup Workers

        // HomeCounters is shared by both workers; each lambda writes only its own field, so the
        // two queries can run at the same time without overwriting each other's result.
        var homeCounters = new HomeCounters();

        // Task.Run inside DoWorkAsync queues each worker as soon as it is created, so the
        // BuildTasks figure measures queuing only and the queries may already be running before
        // the array is complete.
        var workers = new[]
        {
            DoWorkAsync(homeCounters, "latestAchs", x =>
            {
                x.latestAchs = AchievementsLatest_2Degrees();
            }),
            
            
            DoWorkAsync(homeCounters, "latestNotes", x =>
            {
                x.latestNotes = NotesLatest_2Degrees();
            }),
        };
        sectionLog += $"GetSections_Latest[BuildTasks]: {sw.ElapsedMilliseconds} ms; ";
        sw.Restart();

        // Wait blocks until both workers end; if either lambda threw, Wait throws an
        // AggregateException holding the rethrown exceptions, and no section is built or logged.
        Task.WhenAll(workers).Wait();
        sectionLog += $"GetSections_Latest[RunCounterTasks]: {sw.ElapsedMilliseconds} ms; ";
        sw.Restart();

        // FormatTimings renders the entries that DoWorkAsync enqueued into homeCounters, one per
        // worker, including each worker's start offset, its duration, its thread id and any error
        // text.
        sectionLog += "GetSections_Latest[Workers]: " + homeCounters.FormatTimings() + "; ";

        #endregion

        #region Build Sections

        // The section's category list passes through Filter, and the outer list is filtered again
        // on return.
        List<HomeSectionModel> sections =
        [
            #region Your 2 Degree Updates
            new()
            {
                // Order 5 places this section after the three from GetSections (orders 1 to 3)
                // when the client sorts by Order.
                Id = HomeSectionRefs.YourTwoDegreeUpdates,
                Order = 5,

                Categories = new List<HomeCategoryModel>()
                {
                    #region Latest Achievement Updates 2 Degrees
                    new()
                    {
                        // Category ids 301 and 302 are literal numbers rather than
                        // HomeCategoryRefs values, so changing those refs does not move them.
                        Id = 301,
                        Title = "Latest Achievement Updates 2 Degrees",
                        Tiles = homeCounters.latestAchs
                    },
                    #endregion

                    #region Latest Communication 2 Degrees
                    new()
                    {
                        Id = 302,
                        Title = "Latest Communication 2 Degrees",
                        Tiles = homeCounters.latestNotes
                    }
                    #endregion
                }
    .Filter()
            }
            #endregion
    ];
        // sw was restarted after the worker log, so this figure covers only building the section
        // list.
        sectionLog += $"GetSections_Latest[All]: {sw.ElapsedMilliseconds} ms; ";
        sw.Restart();
        Log.Info(sectionLog);

        // Filter is applied to the outer list as the last step, after the inner category list was
        // already filtered.
        return sections.Filter();

        #endregion
    }

    /// <summary>
    /// Get all the widget data shown on the home page for the logged on user.
    /// Counters and basic data are refreshed from the applications data namely, changing statuses or actions on achievements, etc.
    /// The section should reflect the latest state available from the database but not be affected by current filters.
    /// </summary>
    /// <returns></returns>
    public ICollection<HomeSectionModel> GetSections()
    {
        // As in GetSectionsLatest, each stage restarts the stopwatch and adds its own figure to
        // sectionLog, which is logged once just before returning.
        Stopwatch sw = new();
        sw.Start();
        var sectionLog = "";

        #region Setup Current Individual

        // The account is read once here on the calling thread; worker lambdas below use the values
        // derived from it.
        var currentAccount = AccountContext.Current;
        // The account's own IndividualId is used when it is positive; otherwise a proxy account
        // falls back to its NonProxyAccount's IndividualId, and anything else gets 0. Example:
        // IndividualId 0, IsProxy true, NonProxyAccount.IndividualId 15 gives 15.
        var individualId = currentAccount.IndividualId > 0 ? currentAccount.IndividualId : currentAccount.IsProxy ? currentAccount.NonProxyAccount.IndividualId : 0;

        // Loads every SYSNotification row for the resolved individual into memory; with
        // individualId 0 it matches rows whose IndId is 0.
        var notifications = Db.Set<SYSNotification>().Where(n => n.IndId == individualId).ToList();

        // Single throws InvalidOperationException when no SECSubject row, or more than one, has
        // InternalRef "ach", which stops the whole build.
        var achSubjectId = Db.Set<SECSubject>().Single(x => x.InternalRef == "ach").Id;
        // Open statuses are those of the achievement subject that are Active.
        var achStatusesOpen = Utility.Filters.GetCachedStatuses().Where(s => s.SubjectId == achSubjectId && s.Active).ToList();
        // Closed statuses are inactive statuses of the achievement subject, leaving out
        // InternalRef "8"; each of these lines enumerates the cached statuses again.
        var achStatusesClosed = Utility.Filters.GetCachedStatuses().Where(s => s.SubjectId == achSubjectId && !s.Active && s.InternalRef != "8").ToList();
        // Unlike the two lists above, this one is not limited to the achievement subject: it keeps
        // statuses of every subject except InternalRef "8". The basic fiscal-year counters use it.
        var achStatusesAll = Utility.Filters.GetCachedStatuses().Where(s => s.InternalRef != "8").ToList();

        // fy.StartDate and fy.EndDate bound every counter whose name ends in TFY; the other
        // achievement counters run from DateTime.MinValue to DateTime.MaxValue.
        var fy = Utility.Filters.GetFiscalYearSettings();
        
        // Same Single rule as above, for the subject with InternalRef "ind"; its Active statuses
        // feed the individual counters.
        var indSubjectId = Db.Set<SECSubject>().Single(x => x.InternalRef == "ind").Id;
        var indStatusesOpen = Utility.Filters.GetCachedStatuses().Where(s => s.SubjectId == indSubjectId && s.Active).ToList();

        // showInactiveInds is fixed at false here, so both relationship queries below keep only
        // links whose other side has an open status.
        var showInactiveInds = false;

        // hasManager is true when at least one CORIndToInd row has this individual as child, a
        // role whose Mask carries the Manager flag, and a parent whose Status.Open is true; the
        // parent ids are listed only to be counted.
        var hasManager =
            Db.Set<CORIndToInd>()
                .Include(x => x.Parent.Status) // we need include role so we can ensure strict role check
                .Include(x => x.Role).Where(x =>
                    x.ChildId == individualId &&
                    x.Role.Mask.HasFlag(Role.Manager) &&
                    (showInactiveInds || x.Parent.Status.Open))
                .Select(x => x.ParentId).ToList().Count > 0;

        // The mirror of hasManager: true when this individual is the parent of at least one
        // open-status child through a Manager-flagged role. It gates both report categories and
        // three report counters.
        var hasDirectReports =
            Db.Set<CORIndToInd>()
                .Include(x => x.Child.Status) // we need include role so we can ensure strict role check
                .Include(x => x.Role).Where(x =>
                    x.ParentId == individualId &&
                    x.Role.Mask.HasFlag(Role.Manager) &&
                    (showInactiveInds || x.Child.Status.Open))
                .Select(x => x.ChildId).ToList().Count > 0;

        // This figure covers the account lookup, the status and fiscal-year reads and both
        // relationship queries.
        sectionLog += $"GetSections[Initial]: {sw.ElapsedMilliseconds} ms; ";
        sw.Restart();

        #endregion

        #region Setup Ranges

        // Every range list below is built from DeepCopy results, so setting Selected and Level
        // never changes the objects in allRanges, and each worker gets its own instances.
        var allRanges = Utility.Filters.GetRangePoints(false);

        // Keeps only the range point with Id 1 and marks it Selected while leaving Level as it
        // came; if no point has that Id the list is empty.
        var rangePointsMy =
            allRanges.Where(x => x.Id == 1)
                .Select(x => x.DeepCopy())
                .Select(x =>
                {
                    x.Selected = true;
                    return x;
                })
                .ToList();
        
        
        // The range point with Id 4, selected and given Level 1.
        var rangePointsMyManager =
            allRanges.Where(x => x.Id == 4)
                .Select(x => x.DeepCopy())
                .Select(x =>
                {
                    x.Selected = true;
                    x.Level = 1;
                    return x;
                })
                .ToList();

        // The range point with Id 7, selected with Level 1; rangePointsMyAllReports below is built
        // from the same point with Level -1, and Level is the only thing that tells the
        // direct-report counters apart from the all-report counters.
        var rangePointsMyDirectReports =
            allRanges.Where(x => x.Id == 7)
                .Select(x => x.DeepCopy())
                .Select(x =>
                {
                    x.Selected = true;
                    x.Level = 1;
                    return x;
                })
                .ToList();

        // Same Id 7 point as the direct-report list, but with Level -1.
        var rangePointsMyAllReports =
            allRanges.Where(x => x.Id == 7)
                .Select(x => x.DeepCopy())
                .Select(x =>
                {
                    x.Selected = true;
                    x.Level = -1;
                    return x;
                })
                .ToList();

        // Every range point, each selected and given Level -1; only the sumsAllTFY and
        // sumAllBasicTFY counters use this list.
        var rangePointsAll = allRanges
                .Select(x => x.DeepCopy())
                .Select(x =>
                {
                    x.Selected = true;
                    x.Level = -1;
                    return x;
                })
                .ToList();

        // This figure covers only copying and marking the range lists.
        sectionLog += $"GetSections[Ranges]: {sw.ElapsedMilliseconds} ms; ";
        sw.Restart();

        #endregion

        #region Setup Workers ASYNC

        // A fresh HomeCounters for this call; all fourteen workers below write into it, each into
        // a different field, and append to its Timings.
        var homeCounters = new HomeCounters();

        // Each worker's name matches the field it fills, so a FormatTimings entry can be traced
        // back to one counter.
        var workers = new[]
        {
            DoWorkAsync(homeCounters, "sumsMy", x => {
                // sumsMy counts open achievements for range Id 1 with no date bound.
                x.sumsMy =
                    AchievementsHomeCounts(rangePointsMy, achStatusesOpen, DateTime.MinValue, DateTime.MaxValue);
            }),
            DoWorkAsync(homeCounters, "sumsMyManager", x => {
                // When the individual has no manager the query is skipped and an empty
                // SqlAchSumDto is stored, so the tile code that reads sumsMyManager fields without
                // a null check still gets an object.
                x.sumsMyManager = 
                    hasManager ? 
                    AchievementsHomeCounts(rangePointsMyManager, achStatusesOpen, DateTime.MinValue, DateTime.MaxValue) : 
                    new SqlAchSumDto();
            }),
            DoWorkAsync(homeCounters, "sumsMyDirectReports", x => {
                // As with the manager counter, when there are no direct reports an empty
                // SqlAchSumDto is stored instead of running the query.
                x.sumsMyDirectReports = 
                    hasDirectReports ?
                    AchievementsHomeCounts(rangePointsMyDirectReports, achStatusesOpen, DateTime.MinValue, DateTime.MaxValue) : 
                    new SqlAchSumDto();
            }),
            DoWorkAsync(homeCounters, "sumsMyAllReports", x => {
                // Also gated on hasDirectReports, since the all-reports list comes from the same
                // Id 7 range point.
                x.sumsMyAllReports = 
                    hasDirectReports ?
                     AchievementsHomeCounts(rangePointsMyAllReports, achStatusesOpen, DateTime.MinValue, DateTime.MaxValue) :
                     new SqlAchSumDto();
            }),
            DoWorkAsync(homeCounters, "sumsAllTFY", x => {
                // sumsAllTFY counts open achievements across every range point within the fiscal
                // year; it feeds the status tiles in the All This Fiscal Year section.
                x.sumsAllTFY = AchievementsHomeCounts(rangePointsAll, achStatusesOpen, fy.StartDate, fy.EndDate);
            }),
            DoWorkAsync(homeCounters, "sumMyBasicTFY", x => {
                // The basic counters take achStatusesAll, so closed achievements can be counted;
                // the Closed and Count fields read by the this-FY tiles come from these.
                x.sumMyBasicTFY = AchievementsHomeBasicCounts(rangePointsMy, achStatusesAll, fy.StartDate, fy.EndDate);
            }),
            DoWorkAsync(homeCounters, "sumManBasicTFY", x => {
                // Unlike sumsMyManager, this basic counter runs whether or not hasManager is true.
                x.sumManBasicTFY = AchievementsHomeBasicCounts(rangePointsMyManager, achStatusesAll, fy.StartDate, fy.EndDate);
            }),
            DoWorkAsync(homeCounters, "sumDirBasicTFY", x => {
                x.sumDirBasicTFY = AchievementsHomeBasicCounts(rangePointsMyDirectReports, achStatusesAll, fy.StartDate, fy.EndDate);
            }),
            DoWorkAsync(homeCounters, "sumRepBasicTFY", x => {
                x.sumRepBasicTFY = AchievementsHomeBasicCounts(rangePointsMyAllReports, achStatusesAll, fy.StartDate, fy.EndDate);
            }),
            DoWorkAsync(homeCounters, "sumAllBasicTFY", x => {
                x.sumAllBasicTFY = AchievementsHomeBasicCounts(rangePointsAll, achStatusesAll, fy.StartDate, fy.EndDate);
            }),
            DoWorkAsync(homeCounters, "sumDirOpenTFY", x => {
                // Open statuses, direct reports, fiscal year; no tile below reads sumDirOpenTFY.
                x.sumDirOpenTFY = AchievementsHomeBasicCounts(rangePointsMyDirectReports, achStatusesOpen, fy.StartDate, fy.EndDate);
            }),
            DoWorkAsync(homeCounters, "sumIndMy", x => {
                // The individual counters take no dates, so FilterModel keeps its default
                // StartDate and EndDate.
                x.sumIndMy = IndividualsHomeCounts(rangePointsMy, indStatusesOpen);
            }),
            DoWorkAsync(homeCounters, "sumIndMyDirectReports", x => {
                x.sumIndMyDirectReports = IndividualsHomeCounts(rangePointsMyDirectReports, indStatusesOpen);
            }),
            DoWorkAsync(homeCounters, "sumIndMyAllReports", x => {
                x.sumIndMyAllReports = IndividualsHomeCounts(rangePointsMyAllReports, indStatusesOpen);
            })
        };

        // The thread-pool snapshot is taken just after all fourteen workers are queued; logged
        // next to RunCounterTasks, it shows whether a slow wait came from a short pool.
        ThreadPool.GetAvailableThreads(out var workerThreads, out var ioThreads);
        sectionLog += $"GetSections[BuildTasks]: {sw.ElapsedMilliseconds} ms (pool: {workerThreads} workers/{ioThreads} io available, {ThreadPool.PendingWorkItemCount} pending); ";
        sw.Restart();

        // Blocks until all fourteen workers end; one failing worker makes Wait throw an
        // AggregateException after the others finish, and nothing is built or logged.
        Task.WhenAll(workers).Wait();
        sectionLog += $"GetSections[RunCounterTasks]: {sw.ElapsedMilliseconds} ms; ";
        sw.Restart();

        // Per-worker start offsets and durations show which counters overlapped and which one held
        // up the wait.
        sectionLog += "GetSections[WorkersAsync]: " + homeCounters.FormatTimings() + "; ";

        #endregion
        #region Build Sections

        // The result of HasFeature(25) is read once; when it is false the overdue-indicator and
        // no-future-indicator tiles in all three categories become null entries in their lists.
        var bobAchShareEnabled = AccountContext.Service.HasFeature(25);
        // Tile lists, category lists and the section list each go through Filter; null tiles and
        // empty HomeCategoryModel placeholders are what those lists hold when a feature or
        // relationship is missing.
        List<HomeSectionModel> sections =
        [
            #region You And Your Manager
            new()
            {   
                // When hasManager is false, the Your Manager category is an empty
                // HomeCategoryModel rather than a populated one.
                Id = HomeSectionRefs.YouAndYourManager,
                Order = 1,

                Categories = new List<HomeCategoryModel>()
                {
                    #region You
                    new()
                    {
                        // The You category mixes counter tiles that navigate to filtered lists,
                        // two blue tiles that open the achievement and support creation popups,
                        // and two layout tiles; the support count is the only tile here drawn from
                        // an individual counter.
                        Id = HomeCategoryRefs.You,
                        Order = 1,
                        Title = "You",
                        Tiles = new List<HomeCategoryTileModel>()
                        {
                            GetCounterTile(HomeTileRefs.YourOverdueAchievements, "**Overdue** Achievement[s]", 1, "achnocolor.svg", "crimson", homeCounters.sumsMy.Overdue,
                                "achMyOverdue"),
                            HomeTileByStatus(HomeTileRefs.YourCriticalAchievements, 2, "3", "achMyCritical", homeCounters.sumsMy.Critical),
                            bobAchShareEnabled ? GetCounterTile(HomeTileRefs.YourOverdueIndicators, "**Overdue** Indicator[s]", 3, "achnocolor.svg", null,
                                homeCounters.sumsMy.OverdueIndicators, "achMyActiveOverdue") : null,
                            GetCounterTile(HomeTileRefs.YourAchievementsNoDeliverable, "**No** Deliverable", 4, "achnocolor.svg", null, homeCounters.sumsMy.NoDeliverable,
                                "achMyNoDeliverable"),
                            bobAchShareEnabled ? GetCounterTile(HomeTileRefs.YourAchievementsNoFutureIndicators, "**No** Future Indicator[s]", 5, "achnocolor.svg" , null,
                                homeCounters.sumsMy.NoFutureExpectedIndicators, "achMyNoFutureIndicators") : null,
                            HomeTileByStatus(HomeTileRefs.YourWarningAchievements, 6, "2", "achMyWarning", homeCounters.sumsMy.Warning),
                            GetCounterTile(HomeTileRefs.YourOpenAchievements, "**Open** Achievement[s]", 7, "achnocolor.svg", null, homeCounters.sumsMy.Open,
                                "achMyActive"),
                            GetCounterTile(HomeTileRefs.YourClosedAchievementsThisFY, "**Closed** Achievement[s] this FY", 8, "achnocolor.svg", null,
                                homeCounters.sumMyBasicTFY.Closed, "achMyClosedThisFY"),
                            new HomeCategoryTileModel()
                            {
                                Id = HomeTileRefs.YourActiveSupportRequests,
                                Title = "**Active**\nSupport Request[s]",
                                Order = 9,
                                Type = "counter",
                                Icon = "achnocolor.svg",
                                Count = homeCounters.sumIndMy?.SupportTickets,
                                Action = new HomeCategoryTileActionModel()
                                {
                                    Type = "nav",
                                    Layout = "/Help/Support"
                                }
                            }.PluralizeTitle(),
                            new()
                            {
                                Id = HomeTileRefs.CreateNewAchievement,
                                Title = "**Create New**\nAchievement",
                                Order = 10,
                                Type = "blue",
                                Icon = "createnew.svg",
                                Action = new HomeCategoryTileActionModel()
                                {
                                    Type = "pop",
                                    Popup = "ach-create",
                                }
                            },
                            new()
                            {
                                Id = HomeTileRefs.NewSupportRequest,
                                Title = "**New Support**\nRequest",
                                Order = 11,
                                Type = "blue",
                                Icon = "createnew.svg",
                                Action = new HomeCategoryTileActionModel()
                                {
                                    Type = "pop",
                                    Popup = "sup-create",
                                }
                            },
                            new()
                            {
                                Id = HomeTileRefs.ListLayout,
                                Title = "**List** Layout",
                                Order = 12,
                                Type = "layout",
                                Image = "layoutlist.png",
                                Action = new HomeCategoryTileActionModel()
                                {
                                    Type = "nav",
                                    Layout = "/Achievements/List"
                                }
                            },
                            new()
                            {
                                Id = HomeTileRefs.PreviewLayout,
                                Title = "**Preview** Layout",
                                Order = 13,
                                Type = "layout",
                                Image = "layoutpreview.png",
                                Action = new HomeCategoryTileActionModel()
                                {
                                    Type = "nav",
                                    Layout = "/Achievements/Preview"
                                }
                            }
                        }
                        .Filter(),
                    },
                    #endregion
                    #region Your Manager
                    !hasManager ? new HomeCategoryModel() :
                    new()
                    {
                        Id = HomeCategoryRefs.YourManager,
                        Order = 2,
                        Title = "Your Manager",
                        Tiles =
                        new List<HomeCategoryTileModel>()
                        {
                            GetCounterTile(HomeTileRefs.YourManagerOverdueAchievements, "**Overdue** Achievement[s]", 1, "achnocolor.svg", "crimson", homeCounters.sumsMyManager.Overdue,
                                "achMyManagersOverdue"),
                            HomeTileByStatus(HomeTileRefs.YourManagerCriticalAchievements, 2, "3", "achMyManagersCritical", homeCounters.sumsMyManager.Critical),
                            HomeTileByStatus(HomeTileRefs.YourManagerWarningAchievements, 3, "2", "achMyManagersWarning", homeCounters.sumsMyManager.Warning),
                            GetCounterTile(HomeTileRefs.YourManagerOpenAchievements, "**Open** Achievement[s]", 4, "achnocolor.svg", null, homeCounters.sumsMyManager.Open,
                                "achMyManagersAct"),
                            GetCounterTile(HomeTileRefs.YourManagerClosedAchievementsThisFY, "**Closed** Achievement[s] this FY", 5, "achnocolor.svg", null,
                                homeCounters.sumManBasicTFY?.Closed, "achMyManagersClosedThisFY")
                        }.Filter()
                    }
                    #endregion
                }.Filter(),
            },
    #endregion

            #region Your Reports
            new()
            {
                Id = HomeSectionRefs.YourReports,
                Order = 2,
                Categories = new List<HomeCategoryModel>()
                {
                    #region Your Direct Reports
                    !hasDirectReports ? new HomeCategoryModel() :
                    new()
                    {
                        Id = HomeCategoryRefs.YourDirectReports,
                        Order = 1,
                        Title = "Your Direct Reports",
                        Tiles =
                        new List<HomeCategoryTileModel>()
                        {
                            #region Pending approval
                            new()
                            {
                                // Pending Approval counts sumDirBasicTFY.PendingApprovals, which
                                // covers direct reports within the fiscal year across all statuses
                                // except InternalRef "8"; the New badge is always set, whatever
                                // the count.
                                Id = HomeTileRefs.YourDirectReportsPendingApproval,
                                Title = "**Pending** Approval",
                                Data = "apr",
                                Order = 1,
                                Type = "counter",
                                Icon = "approval.svg",
                                Accent = "#2b80df",
                                Count = homeCounters.sumDirBasicTFY?.PendingApprovals,
                                Action = new HomeCategoryTileActionModel()
                                {
                                    Type = "nav",
                                    Layout = "/Achievements/List" + TryAppendFavId("achPendingApprovalsThisFY"),
                                },
                                Badge = new()
                                {
                                    Background = "#2b80df",
                                    Title = "New"
                                }
                            },
                            #endregion
                            #region Overdue achievements
                            GetCounterTile(HomeTileRefs.YourDirectReportsOverdueAchievements, "**Overdue** Achievement[s]", 2, "achnocolor.svg", "crimson", homeCounters.sumsMyDirectReports.Overdue,
                                "achMyDirRepOverdue"),
                            #endregion
                            #region Critical achievements	
                            HomeTileByStatus(HomeTileRefs.YourDirectReportsCritical, 3, "3", "achMyDirRepCritical", homeCounters.sumsMyDirectReports.Critical),
                            #endregion	
                            #region Overdue indicators
                            bobAchShareEnabled ? GetCounterTile(HomeTileRefs.YourDirectReportsOverdueIndicators, "**Overdue** Indicator[s]", 4, "achnocolor.svg", null,
                                homeCounters.sumsMyDirectReports.OverdueIndicators, "achMyDirRepOverdueInc") : null,
                            #endregion	
                            #region No deliverable
                            GetCounterTile(HomeTileRefs.YourDirectReportsAchievementsNoDeliverable, "**No** Deliverable", 5, "achnocolor.svg", null, homeCounters.sumsMyDirectReports.NoDeliverable,
                                "achMyDirRepNoDeliverable"),
                            #endregion
                            #region No future indicators
                            bobAchShareEnabled ? GetCounterTile(HomeTileRefs.YourDirectReportsAchievementsNoFutureIndicators, "**No** Future Indicator[s]", 6, "achnocolor.svg", null,
                                homeCounters.sumsMyDirectReports.NoFutureExpectedIndicators, "achMyDirRepNoFutureIndicators") : null,
                            #endregion	
                            #region Warning achievements
                            HomeTileByStatus(HomeTileRefs.YourDirectReportsWarning, 7, "2", "achMyDirRepWarning", homeCounters.sumsMyDirectReports.Warning),
                            #endregion
                            #region Active direct reports 
                            new HomeCategoryTileModel()
                            {
                                Id = HomeTileRefs.YourActiveDirectReports,
                                Title = "**Active** Direct Report[s]",
                                Order = 8,
                                Type = "counter",
                                Icon = "indnocolor.svg",
                                Count = homeCounters.sumIndMyDirectReports?.Active,
                                Action = new HomeCategoryTileActionModel()
                                {
                                    Type = "nav",
                                    Layout = "/Individuals/List" + TryAppendFavId("indMyDirRep")
                                }
                            }.PluralizeTitle(),
                            new()
                            {
                                Id = HomeTileRefs.YourDirectReportsNoOpenAchievements,
                                Title = "with **No Open** Achievements",
                                Order = 8,
                                Type = "counter",
                                Icon = "indnocolor.svg",
                                Count = homeCounters.sumIndMyDirectReports?.ActiveNoOpenAchievements,
                                Action = new HomeCategoryTileActionModel()
                                {
                                    Type = "nav",
                                    Layout = "/Individuals/List" + TryAppendFavId("indMyDirRepNoActiveAch")
                                }
                            },
                            #endregion
                            #region All active achievements
                            GetCounterTile(HomeTileRefs.YourDirectReportsOpenAchievements, "**Open** Achievement[s]", 9, "achnocolor.svg", null, homeCounters.sumsMyDirectReports.Open,
                                "achMyDirRepActive"),
                            GetCounterTile(HomeTileRefs.YourDirectReportsClosedThisFY, "**Closed** Achievement[s] this FY", 10, "achnocolor.svg", null,
                                homeCounters.sumDirBasicTFY?.Closed, "achMyDirRepClosedThisFY")
                            #endregion	
                        }.Filter()
                    },
                    #endregion
                    #region All Your Reports
                    !hasDirectReports ? new HomeCategoryModel() :
                    new()
                    {
                        Id = HomeCategoryRefs.AllYourReports,
                        Order = 2,
                        Title = "All Your Reports",
                        Tiles =
                        new List<HomeCategoryTileModel>()
                        {
                            #region Overdue achievements
                            GetCounterTile(HomeTileRefs.AllYourReportsOverdueAchievements, "**Overdue** Achievement[s]", 1, "achnocolor.svg", "crimson", homeCounters.sumsMyAllReports.Overdue,
                                "achMyAllRepOverdue"),
                            #endregion	
                            #region Critical achievements	
                            HomeTileByStatus(HomeTileRefs.AllYourReportsCritical, 2, "3", "achMyAllRepCritical", homeCounters.sumsMyAllReports.Critical),
                            #endregion	
                            #region Overdue indicators
                            bobAchShareEnabled ? GetCounterTile(HomeTileRefs.AllYourReportsOverdueIndicators, "**Overdue** Indicator[s]", 3, "achnocolor.svg", null,
                                homeCounters.sumsMyAllReports.OverdueIndicators, "achMyAllRepOverdueInc") : null,
                            #endregion	
                            #region No deliverable
                            GetCounterTile(HomeTileRefs.AllYourReportsAchievementsNoDeliverable, "**No** Deliverable", 4, "achnocolor.svg", null, homeCounters.sumsMyAllReports.NoDeliverable,
                                "achMyAllRepNoDeliverable"),
                            #endregion
                            #region No future indicators
                            bobAchShareEnabled ? GetCounterTile(HomeTileRefs.AllYourReportsAchievementsNoFutureIndicators, "**No** Future Indicator[s]", 5, "achnocolor.svg", null,
                                homeCounters.sumsMyAllReports.NoFutureExpectedIndicators, "achMyAllRepNoFutureIndicators") : null,
                            #endregion	
                            #region Warning achievements
                            HomeTileByStatus(HomeTileRefs.AllYourReportsWarning, 6, "2", "achMyAllRepWarning", homeCounters.sumsMyAllReports.Warning),
                            #endregion
                            #region Active direct reports 
                            new HomeCategoryTileModel()
                            {
                                Id = HomeTileRefs.YourActiveReports,
                                Title = "**Active** Report[s]",
                                Order = 7,
                                Type = "counter",
                                Icon = "indnocolor.svg",
                                Count = homeCounters.sumIndMyAllReports?.Active,
                                Action = new HomeCategoryTileActionModel()
                                {
                                    Type = "nav",
                                    Layout = "/Individuals/List" + TryAppendFavId("indMyAllRep")
                                }
                            }.PluralizeTitle(),
                            new()
                            {
                                Id = HomeTileRefs.YourDirectReportsNoOpenAchievements,
                                Title = "with **No Open** Achievements",
                                Order = 7,
                                Type = "counter",
                                Icon = "indnocolor.svg",
                                Count = homeCounters.sumIndMyAllReports?.ActiveNoOpenAchievements,
                                Action = new HomeCategoryTileActionModel()
                                {
                                    Type = "nav",
                                    Layout = "/Individuals/List" + TryAppendFavId("indMyAllRepNoActiveAch")
                                }
                            },
                            #endregion	
                            #region All active achievements
                            GetCounterTile(HomeTileRefs.AllYourReportsOpenAchievements, "**Open** Achievement[s]", 8, "achnocolor.svg", null, homeCounters.sumsMyAllReports.Open,
                                "achMyAllRepAct"),
                            GetCounterTile(HomeTileRefs.AllYourReportsClosedThisFY, "**Closed** Achievement[s] this FY", 9, "achnocolor.svg", null,
                                homeCounters.sumRepBasicTFY?.Closed, "achMyRepClosedThisFY"),
                            GetCounterTile(HomeTileRefs.AllYourReportsAllAchThisFY, "**All** Achievements this FY", 10, "achnocolor.svg", null,
                                homeCounters.sumRepBasicTFY?.Count, "achMyAllRepThisFY")
                            #endregion	
                        }.Filter()
                    }
                    #endregion
                }.Filter()
            },
    #endregion

            #region All This Fiscal Year
            new()
            {
                Id = HomeSectionRefs.AllThisFiscalYear,
                Order = 3,
                Categories = new List<HomeCategoryModel>()
                {
                    new()
                    {
                        // Critical and warning tiles here read sumsAllTFY (open statuses only),
                        // while the open, closed and all tiles read sumAllBasicTFY (all statuses
                        // except InternalRef "8"); id 101 is a literal rather than a
                        // HomeCategoryRefs value.
                        Id = 101,
                        Title = "All This Fiscal Year",
                        Tiles = new List<HomeCategoryTileModel>() {
                            HomeTileByStatus(HomeTileRefs.AllThisFiscalYearCritical, 1, "3", "achAllCriticalThisFY", homeCounters.sumsAllTFY?.Critical),
                            HomeTileByStatus(HomeTileRefs.AllThisFiscalYearWarning, 2, "2", "achAllWarningThisFY", homeCounters.sumsAllTFY?.Warning),
                            #region Active achievements this FY
                            new HomeCategoryTileModel()
                            {
                                Id = HomeTileRefs.AllThisFiscalYearOpenAchievements,
                                Title = "**Open** Achievement[s] This FY",
                                Order = 3,
                                Type = "counter",
                                Icon = "achnocolor.svg",
                                Count = homeCounters.sumAllBasicTFY?.Open,
                                Action = new HomeCategoryTileActionModel()
                                {
                                    Type = "nav",
                                    Layout = "/Achievements/List" + TryAppendFavId("achAllActiveThisFY")
                                }
                            }.PluralizeTitle(),
                            #endregion
                            #region All closed achievements
                            new HomeCategoryTileModel()
                            {
                                Id = HomeTileRefs.AllThisFiscalYearClosedAchievements,
                                Title = "**Closed** Achievement[s] this FY",
                                Order = 4,
                                Type = "counter",
                                Icon = "achlistitem.svg",
                                Count = homeCounters.sumAllBasicTFY?.Closed,
                                Action = new HomeCategoryTileActionModel()
                                {
                                    Type = "nav",
                                    Layout = "/Achievements/List" + TryAppendFavId("achAllClosedThisFY")
                                }
                            }.PluralizeTitle(),
                            #endregion
                            #region All achievements this FY
                            new()
                            {
                                Id = HomeTileRefs.AllThisFiscalYear,
                                Title = "**All** Achievements this FY",
                                Order = 5,
                                Type = "counter",
                                Icon = "achnocolor.svg",
                                Count = homeCounters.sumAllBasicTFY?.Count,
                                Action = new HomeCategoryTileActionModel()
                                {
                                    Type = "nav",
                                    Layout = "/Achievements/List" + TryAppendFavId("achAllThisFY")
                                }
                            }
                            #endregion
    }   .Filter()
                    }
                }.Filter()
            },
            #endregion

        ];
        // This last figure covers building every tile, including each TryAppendFavId query and
        // each status lookup made while the lists were created.
        sectionLog += $"GetSections[Rest]: {sw.ElapsedMilliseconds} ms; ";
        sw.Restart();
        // One log line for the whole call, holding every stage figure plus the thread-pool
        // snapshot and the per-worker timings.
        Log.Info(sectionLog);

        // Filter is applied to the outer section list as the last step, after the nested category
        // and tile lists were already filtered.
        return sections.Filter();

        #endregion
    }

    #endregion

    #region Private Members

    /// <summary>
    /// Asks HomeLatestAch2DegreesQuery for achievements from the last 365 days, with no status or
    /// range restriction and inactive individuals included, and maps each row to an "ach" tile
    /// whose action opens the ach-detail popup for that achievement id.
    /// </summary>
    private ICollection<HomeCategoryTileModel> AchievementsLatest_2Degrees()
    {
        // Both now and ModifiedAt are cut to whole dates, so the label counts calendar days.
        // Example: now is the 10th and ModifiedAt is the 7th at 23:00, so the difference is 3 days
        // and the label reads "Updated 3 day(s) ago"; the same date gives "Updated today".
        DateTime now = DateTime.UtcNow.Date;

        // StartDate uses the full UtcNow timestamp minus 365 days, not the date-only now, so the
        // window starts at the current time of day a year back.
        return Utility.Security.HomeLatestAch2DegreesQuery(new FilterModel()
        {
            Statuses = [],
            StartDate = DateTime.UtcNow.AddDays(-365),
            EndDate = DateTime.MaxValue,
            RangePoints = [],
            InactiveIndividuals = true,
        }).ToList().Select(a => new HomeCategoryTileModel()
        {
            Id = a.Id,
            Title = a.Title,
            Type = "ach",
            Icon = "achlistitem.svg",
            Image = "achbg.jpg",
            Owners = a.OwnerTitle,
            Label = "Updated " + (a.ModifiedAt.Date == now ? "today" : $"{(now - a.ModifiedAt.Date).TotalDays} day(s) ago"),
            Accent = a.StatusColor,
            Action = new()
            {
                Type = "pop",
                Popup = "ach-detail",
                ItemId = a.Id
            }
        }).ToList();
    }

    /// <summary>
    /// Builds "note" tiles from the latest notes query using the same one-year filter as the
    /// achievement tiles; the tile Id is the note id, while the action's ItemId is the row's Id and
    /// carries Section "not".
    /// </summary>
    private ICollection<HomeCategoryTileModel> NotesLatest_2Degrees()
    {
        // Labels use the same whole-calendar-day arithmetic as the achievement tiles, applied to
        // NoteModifiedAt.
        DateTime now = DateTime.UtcNow.Date;

        // ToList runs the query once, so the author lookup and the tile mapping both work on the
        // same in-memory rows.
        var notes = Utility.Security.HomeLatestNotes2DegreesQuery(new FilterModel()
        {
            Statuses = [],
            StartDate = DateTime.UtcNow.AddDays(-365),
            EndDate = DateTime.MaxValue,
            RangePoints = [],
            InactiveIndividuals = true,
        }).ToList();

        // Distinct on the (NoteModifiedBy, NoteProxyId) pair means GetNoteAuthorName runs once per
        // distinct pair rather than once per note. Example: ten notes written by two pairs make
        // two calls. Every note's pair is then sure to be a key in the dictionary.
        var authors = notes
            .Select(a => (a.NoteModifiedBy, a.NoteProxyId))
            .Distinct()
            .ToDictionary(
                k => k,
                k => E2M.GetNoteAuthorName(Db, k.NoteModifiedBy, k.NoteProxyId));

        // Link carries the achievement title and Title carries the note text, so the tile's main
        // text is the note itself.
        return notes.Select(a => new HomeCategoryTileModel()
        {
            Id = a.NoteId,
            Link = a.Title,
            Title = a.NoteDescription,
            Type = "note",
            Icon = "achnocolor.svg",
            Author = authors[(a.NoteModifiedBy, a.NoteProxyId)],
            Label = "Updated " + (a.NoteModifiedAt.Date == now ? "today" : $"{(now - a.NoteModifiedAt.Date).TotalDays} day(s) ago"),
            Action = new()
            {
                Type = "pop",
                Popup = "ach-detail",
                ItemId = a.Id,
                Section = "not"
            }
        }).ToList();
    }

    /// <summary>
    /// Builds a counter tile that navigates to the achievement list, with the favorite id appended
    /// when one exists. The count may be null, as when a counter field is read through ?. on a null
    /// counter object.
    /// </summary>
    private HomeCategoryTileModel GetCounterTile(int id, string title, int order, string icon, string? accent, int? count, string favoriteRef)
    {
        // PluralizeTitle runs on the finished tile, after Count is set, and the "[s]" marker is
        // left in the title for it.
        return new HomeCategoryTileModel()
            {
                Id = id,
                Title = title,
                Order = order,
                Type = "counter",
                Icon = icon,
                Accent = accent,
                Count = count,
                Action = new HomeCategoryTileActionModel()
                {
                    Type = "nav",
                    Layout = "/Achievements/List" + TryAppendFavId(favoriteRef)
                }
            }
            .PluralizeTitle();
    }

    /// <summary>
    /// Builds a counter tile whose title and accent come from the cached status with the given
    /// InternalRef rather than from a caller's text; callers pass "3" or "2".
    /// </summary>
    private HomeCategoryTileModel HomeTileByStatus(int id, int order, string status, string favoriteRef, int? count)
    {
        // The lookup spans statuses of every subject, and each Single call below throws if no
        // status, or more than one, has this InternalRef.
        var stA = Utility.Filters.GetCachedStatuses().Where(s => s.InternalRef == status).ToList();

        // The prefixes "Open - ", "Draft - " and "Closed - " are stripped before the title is
        // bolded. Example: a status titled "Open - Late" gives "**Late** Achievement[s]".
        return new HomeCategoryTileModel()
        {
            Id = id,
            Title = "**" + stA.Single().Title.Replace("Open - ", "").Replace("Draft - ", "").Replace("Closed - ", "") + "** Achievement[s]",
            Order = order,
            Type = "counter",
            Icon = "achlistitem.svg",
            Accent = stA.Single().Color,
            Count = count,
            Action = new HomeCategoryTileActionModel()
            {
                Type = "nav",
                Layout = "/Achievements/List" + TryAppendFavId(favoriteRef)
            }
        }.PluralizeTitle();
    }

    /// <summary>
    /// Wraps the arguments in a FilterModel for AchHomeCounts. When secondaryFilterOptionId is
    /// given, for example 12, SelectedSecondaryFiltersOptionIds becomes [12]; when it is null,
    /// which is how every call in this class leaves it, that property is null.
    /// </summary>
    private SqlAchSumDto AchievementsHomeCounts(ICollection<FilterRangePointModel> ranges,
        ICollection<StaItemModel> statuses, DateTime startDate, DateTime endDate, int? secondaryFilterOptionId = null)
    {
        // Statuses and ranges are passed as the same list instances that the other workers
        // receive; the range lists were deep-copied when they were built, not per call.
        return Utility.Security.AchHomeCounts(new FilterModel()
        {
            StartDate = startDate,
            EndDate = endDate,
            Statuses = statuses,
            SelectedSecondaryFiltersOptionIds = secondaryFilterOptionId is not null ? [secondaryFilterOptionId.Value] : null,
            RangePoints = ranges
        });
    }

    /// <summary>
    /// Builds the same FilterModel as AchievementsHomeCounts but calls AchHomeBasicCounts, which
    /// returns the SqlAchSumBasicDto whose Open, Closed, Count and PendingApprovals fields the
    /// this-FY tiles read.
    /// </summary>
    private SqlAchSumBasicDto AchievementsHomeBasicCounts(ICollection<FilterRangePointModel> ranges,
        ICollection<StaItemModel> statuses, DateTime startDate, DateTime endDate, int? secondaryFilterOptionId = null)
    {
        // Each call creates its own FilterModel, so parallel workers never share a filter object.
        return Utility.Security.AchHomeBasicCounts(new FilterModel()
        {
            StartDate = startDate,
            EndDate = endDate,
            Statuses = statuses,
            SelectedSecondaryFiltersOptionIds = secondaryFilterOptionId is not null ? [secondaryFilterOptionId.Value] : null,
            RangePoints = ranges
        });
    }

    /// <summary>
    /// Builds a FilterModel without dates for IndHomeCounts, which returns the SqlIndSumDto whose
    /// SupportTickets, Active and ActiveNoOpenAchievements fields feed the individual tiles.
    /// </summary>
    private SqlIndSumDto IndividualsHomeCounts(ICollection<FilterRangePointModel> ranges,
        ICollection<StaItemModel> statuses, int? secondaryFilterOptionId = null)
    {
        // StartDate and EndDate are not set, so they keep FilterModel's defaults.
        return Utility.Security.IndHomeCounts(new FilterModel()
        {
            Statuses = statuses,
            SelectedSecondaryFiltersOptionIds = secondaryFilterOptionId is not null ? [secondaryFilterOptionId.Value] : null,
            RangePoints = ranges
        });
    }

    /// <summary>
    /// Queues one named unit of work on the thread pool against the shared HomeCounters, restores
    /// the caller's account on the worker thread, and records a timing entry whether the work
    /// succeeds or fails.
    /// </summary>
    private Task DoWorkAsync(HomeCounters homeCounters, string name, Action<HomeCounters> action)
    {
        // The arguments are checked on the calling thread, so a bad argument throws from
        // DoWorkAsync itself while the workers array is being built, not later from Wait.
        if (homeCounters is null)
        {
            throw new ArgumentNullException(nameof(homeCounters));
        }

        // An empty name is rejected along with null, because the name is the only label on the
        // timing entry.
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(nameof(name));

        }

        if (action is null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        // The caller's account is captured here, before Task.Run, so the worker can use it even
        // when the pool thread starts without one.
        var acc = AccountContext.Current;

        return Task.Run(() =>
        {
            // The captured account is passed to AccountContext.Service.Set only when the worker
            // thread sees no current account; an existing one is left as it is.
            if (AccountContext.Current is null)
            {
                AccountContext.Service.Set(acc);
            }
            // startMs is read from the Clock shared by every worker, so the entries show when each
            // worker began relative to the others, while sw measures only this worker's own run.
            var startMs = homeCounters.Clock.ElapsedMilliseconds;
            var sw = Stopwatch.StartNew();
            string? error = null;
            try
            {
                // The action writes its result into its own field of homeCounters; that object is
                // where results come back, not the task.
                action(homeCounters);
            }
            catch (Exception ex)
            {
                // Only the exception's type name and message are kept in the timing entry; throw
                // rethrows the original exception with its stack, so the task faults and Wait
                // surfaces it.
                error = ex.GetType().Name + ": " + ex.Message;
                throw;
            }
            finally
            {
                // Being in finally, the timing entry is queued on both success and failure; error
                // stays null on success.
                sw.Stop();
                // Environment.CurrentManagedThreadId records which pool thread ran the work, so
                // FormatTimings can show whether workers shared threads.
                homeCounters.Timings.Enqueue(new HomeCounterTiming(
                    name,
                    startMs,
                    sw.ElapsedMilliseconds,
                    Environment.CurrentManagedThreadId,
                    error));
            }

            // Because the lambda returns a Task, Task.Run uses its Func<Task> overload and unwraps
            // the inner task; that task is already complete, so the returned task finishes when
            // the lambda returns.
            return Task.FromResult(0);
        });
    }

    /// <summary>
    /// Get the first id for our favs, if not null a slash, else nothing.
    /// This ensures it works if there are no favs.
    /// </summary>
    /// <param name="internalRef"></param>
    /// <param name="forceOldSecurity"></param>
    /// <returns></returns>
    private string TryAppendFavId(
        string internalRef,
        bool forceOldSecurity = false)
    { 
        // Takes the first REFFavorite whose InternalRef matches. Every call is a separate database
        // query, and GetSections makes one for each navigating tile it builds.
        var fav =  Db.Set<REFFavorite>().FirstOrDefault(f => f.InternalRef == internalRef);

        // A missing favorite gives an empty suffix, so the link falls back to the bare list path.
        if (fav?.Id is null)
        {
            // Example: no favorite "achMyActive" exists, so the Layout stays "/Achievements/List".
            return string.Empty;
        }
        else
        {
            // Example: a favorite with Id 42 gives "/42", making the Layout
            // "/Achievements/List/42".
            return $"/{fav.Id}";
        }
    }

    #endregion
}
