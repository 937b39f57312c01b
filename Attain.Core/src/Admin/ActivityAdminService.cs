/*
 * Reads API usage log rows to build an admin activity view: a list of people per day with a daily
 * people chart, and a detailed reconstruction of one person's day. Both public methods validate
 * the site-administration feature before reading any logs. GetActivityAsync settles a date window,
 * then runs a shared filtered query twice, once for person-day groups and once for distinct
 * correlation counts. It adds visit counts from a raw SQL window-function query, merges the three
 * in memory and attaches account names. GetPersonDayAsync pulls a capped, time-ordered row set for
 * one account and day and derives visits, layer counts, performance bands, slow calls and context
 * breakdowns in memory. Log rows come from the logs context and names from the main context.
 */
using Attain.Contract.Models.Logging;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Storage;
using Attain.Storage.Entities;
using Attain.Storage.Logging;
using Attain.Storage.Logging.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Core.Admin
{
    /// <summary>
    /// Admin-scope reads of application request traffic (<c>SYSApiUsage</c>), for the activity
    /// dashboard and the per-person drill-down.
    /// </summary>
    [ServiceExport(typeof(IActivityAdminService), typeof(IAdminService), DependencyScope.Scoped)]
    public class ActivityAdminService : AdminService, IActivityAdminService
    {
        /// <summary>Inclusive window, in days, when neither bound is supplied.</summary>
        private const int DefaultWindowDays = 30;

        /// <summary>How far back the traffic-days-only window may reach.</summary>
        private const int MaxWindowDays = 366;

        /// <summary>Session gap applied when none is given: 30 minutes of quiet ends a visit.</summary>
        private const int DefaultSessionGapMinutes = 30;

        /// <summary>
        /// Upper clamp for the session gap, 720 minutes or 12 hours; both public methods clamp the
        /// requested gap into 1..720 after mapping non-positive values to 30.
        /// </summary>
        private const int MaxSessionGapMinutes = 720;

        /// <summary>The control account, left out when support traffic is excluded.</summary>
        private const int SupportAccountId = 1;

        /// <summary>Hard ceiling on <c>SYSApiUsage</c> rows pulled for one person-day reconstruction.</summary>
        private const int PersonDayRowCap = 50_000;

        /// <summary>How many journey labels / context rows each breakdown keeps.</summary>
        private const int TopBreakdownCount = 12;

        /// <summary>
        /// Entries kept in each frontend, remote address and user agent list built by
        /// BuildContextCounts.
        /// </summary>
        private const int ContextListCount = 25;

        /// <summary>
        /// How many calls at or above the attention band make the slowest-calls list.
        /// </summary>
        private const int SlowestCallCount = 5;

        /// <summary>Performance bands for the per-person timeline, in seconds.</summary>
        private const double PerfAttentionSeconds = 3d;
        /// <summary>
        /// A call of 7 seconds or more is problematic, 3 up to 7 is attention, and anything below 3
        /// is normal.
        /// </summary>
        private const double PerfProblematicSeconds = 7d;

        /// <summary>
        /// The same array feeds both LINQ exclusion filters and the SQL parameters in
        /// GetVisitCountsAsync, so an edit here changes both in step.
        /// </summary>
        private static readonly string[] LoopbackAddresses = { "127.0.0.1", "::1", "0.0.0.0" };

        /// <summary>
        /// Log rows are read from this context, while account and person names come from the main
        /// context below.
        /// </summary>
        private readonly LogsDbContext _logsDb;
        private readonly AttainDbContext _db;

        public ActivityAdminService(CoreDependencies coreDependencies, LogsDbContext logsDb, AttainDbContext db)
            : base(coreDependencies)
        {
            _logsDb = logsDb;
            _db = db;
        }

        #region Activity list

        [LogBefore("get activity")]
        public async Task<ActivityLogModel> GetActivityAsync(ActivityFilterModel filter, CancellationToken cancellationToken)
        {
            // The feature check runs before any query, so every log read in this method sits
            // behind it.
            AccountContext.Service.ValidateFeature((int)Attain.Contract.Enums.FeatureType.SiteAdministrationEnabled);
            // A null filter is replaced by a fresh one so the property reads below never
            // dereference null.
            filter ??= new ActivityFilterModel();

            // Resolve the bounds once; the label and chart derive from these same fields.
            var toUtc = filter.ToUtc ?? DateTime.UtcNow;
            // Non-positive falls back to the 30-minute default, the same rule people-day applies.
            var gapMinutes = Math.Clamp(filter.SessionGapMinutes <= 0 ? DefaultSessionGapMinutes : filter.SessionGapMinutes,
                                        1, MaxSessionGapMinutes);

            DateTime fromUtc;
            // Traffic-days mode makes the window the N most recent days that had matching traffic,
            // searched back at most 366 days; with WindowDays 7 but traffic on only 3 days that
            // year, those 3 days are used and fromUtc is midnight of the oldest.
            if (filter.TrafficDaysOnly)
            {
                // Non-positive means the 30-day default, and the result is clamped into 1..366.
                var days = Math.Clamp(filter.WindowDays <= 0 ? DefaultWindowDays : filter.WindowDays, 1, MaxWindowDays);
                var searchFloor = toUtc.AddDays(-MaxWindowDays);
                var recentDays = await BuildFilteredQuery(searchFloor, toUtc, filter)
                    .Select(x => x.Time.Date)
                    .Distinct()
                    .OrderByDescending(d => d)
                    .Take(days)
                    .ToListAsync(cancellationToken);

                // Nothing in the whole capped horizon: fall back to yesterday alone.
                fromUtc = recentDays.Count > 0 ? recentDays.Min() : toUtc.AddDays(-1);
            }
            else
            {
                // Explicit mode: a missing FromUtc means 30 days before toUtc.
                fromUtc = filter.FromUtc ?? toUtc.AddDays(-DefaultWindowDays);
                // An inverted or over-long range falls back to the default window.
                var malformed = fromUtc >= toUtc || (toUtc - fromUtc).TotalDays > MaxWindowDays;
                // For example, a from after to, or a 400-day span, resets fromUtc to toUtc minus
                // 30 days; toUtc itself is kept as given.
                if (malformed)
                    fromUtc = toUtc.AddDays(-DefaultWindowDays);
            }

            // This query is only composed here; each ToListAsync below runs it separately against
            // the database.
            var query = BuildFilteredQuery(fromUtc, toUtc, filter);

            // One row per person per day.
            var activeDays = await query
                .GroupBy(x => new { AccountId = x.AccountId, Day = x.Time.Date })
                .Select(g => new { g.Key.AccountId, g.Key.Day, First = g.Min(x => x.Time), Last = g.Max(x => x.Time), EventCount = g.Count() })
                .ToListAsync(cancellationToken);

            // Distinct correlation ids per person-day count the requests made that day.
            var correlationPairs = await query
                .Where(x => x.CorrelationId != null)
                .Select(x => new { x.AccountId, Day = x.Time.Date, x.CorrelationId })
                .Distinct()
                .GroupBy(x => new { x.AccountId, x.Day })
                .Select(g => new { g.Key.AccountId, g.Key.Day, Count = g.Count() })
                .ToListAsync(cancellationToken);

            // Visits fold raw intervals into sessions, so they take the SQL fold rather than this LINQ.
            var visitRows = await GetVisitCountsAsync(filter, fromUtc, toUtc, gapMinutes, cancellationToken);

            // Both lookups are keyed by account and midnight date; the visit rows carry a
            // non-nullable id, so it is cast to int? to match the nullable AccountId used in the
            // lookups below.
            var correlationLookup = correlationPairs.ToDictionary(c => (c.AccountId, c.Day), c => c.Count);
            var visitLookup = visitRows.ToDictionary(v => (AccountId: (int?)v.AccountId, v.Day), v => v.Visits);

            // AccountId.Value cannot be null here because BuildFilteredQuery drops rows without an
            // account. A person-day with no correlation row gets 0 requests, and one with no visit
            // row gets 1, since any active day holds at least one visit.
            var people = activeDays.Select(a => new ActivityPersonDayModel
            {
                Day = DateTime.SpecifyKind(a.Day, DateTimeKind.Utc),
                AccountId = a.AccountId.Value,
                FirstUtc = DateTime.SpecifyKind(a.First, DateTimeKind.Utc),
                LastUtc = DateTime.SpecifyKind(a.Last, DateTimeKind.Utc),
                EventCount = a.EventCount,
                CorrelationCount = correlationLookup.TryGetValue((a.AccountId, a.Day), out var c) ? c : 0,
                Visits = visitLookup.TryGetValue((a.AccountId, a.Day), out var v) ? v : 1
            })
            .OrderByDescending(p => p.Day)
            .ThenByDescending(p => p.CorrelationCount)
            .ThenByDescending(p => p.EventCount)
            .ToList();

            // Names are written into the already sorted list in place; an account id with no match
            // keeps no name.
            await ResolveAccountNamesAsync(people, cancellationToken);

            // Days counts distinct people per day, because activeDays holds exactly one entry per
            // person per day.
            return new ActivityLogModel
            {
                FromUtc = DateTime.SpecifyKind(fromUtc, DateTimeKind.Utc),
                ToUtc = DateTime.SpecifyKind(toUtc, DateTimeKind.Utc),
                // Zero-filled across the whole range unless only traffic days were asked for.
                Days = BuildDailyCounts(activeDays.Select(a => a.Day), fromUtc, toUtc, !filter.TrafficDaysOnly),
                People = people
            };
        }
        #endregion

        #region Person day

        [LogBefore("get activity person-day")]
        public async Task<ActivityPersonDayDetailModel> GetPersonDayAsync(ActivityPersonDayRequestModel request, CancellationToken cancellationToken)
        {
            // The null check comes before the feature check, so a null request throws without
            // touching the account context.
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            AccountContext.Service.ValidateFeature((int)Attain.Contract.Enums.FeatureType.SiteAdministrationEnabled);

            // Same gap rule as the list view: non-positive becomes 30, then clamp to 1..720
            // minutes, converted to seconds for the fold.
            var gapMinutes = Math.Clamp(
                request.SessionGapMinutes <= 0 ? DefaultSessionGapMinutes : request.SessionGapMinutes,
                1, MaxSessionGapMinutes);
            var gapSeconds = gapMinutes * 60;

            // The requested day is cut to midnight, giving the half-open window from that midnight
            // to the next.
            var dayStart = request.Day.Date;
            var dayEnd = dayStart.AddDays(1);

            // Only the local-address exclusion is applied here; support traffic is not filtered
            // for a single person's day.
            var query = _logsDb.Set<SYSApiUsage>().AsNoTracking()
                .Where(x => x.Time >= dayStart && x.Time < dayEnd && x.AccountId == request.AccountId);

            if (request.ExcludeLocal)
                query = query.Where(x => x.RemoteAddress == null || !LoopbackAddresses.Contains(x.RemoteAddress));

            // Ordering by Time then Id gives the fold below a stable chronological sequence, and
            // taking one row past the cap reveals whether more exist.
            var rows = await query
                .OrderBy(x => x.Time).ThenBy(x => x.Id)
                .Take(PersonDayRowCap + 1)
                .Select(x => new PersonDayRow
                {
                    Time = x.Time,
                    CorrelationId = x.CorrelationId,
                    Component = x.Component,
                    Method = x.Method,
                    Performance = x.Performance,
                    Frontend = x.Frontend,
                    RemoteAddress = x.RemoteAddress,
                    UserAgent = x.UserAgent,
                    ProxyId = x.ProxyId,
                    Layer = x.Layer
                })
                .ToListAsync(cancellationToken);

            // For example, 50,001 fetched rows set Truncated and keep the first 50,000; every
            // figure below then describes only the kept rows.
            var truncated = rows.Count > PersonDayRowCap;
            if (truncated)
                rows = rows.GetRange(0, PersonDayRowCap);

            var detail = new ActivityPersonDayDetailModel
            {
                AccountId = request.AccountId,
                Day = DateTime.SpecifyKind(dayStart, DateTimeKind.Utc),
                Truncated = truncated,
                EventCount = rows.Count
            };

            // An empty day still gets the account name, but visits, counts and lists stay at the
            // model's defaults.
            if (rows.Count == 0)
            {
                await ResolveOneAccountNameAsync(detail, cancellationToken);
                return detail;
            }

            // Rows are time-ordered, so the first and last entries give the day's first and last
            // events.
            detail.FirstUtc = DateTime.SpecifyKind(rows[0].Time, DateTimeKind.Utc);
            detail.LastUtc = DateTime.SpecifyKind(rows[rows.Count - 1].Time, DateTimeKind.Utc);
            // Requests are distinct non-null correlation ids across the whole day.
            detail.RequestCount = rows.Where(r => r.CorrelationId != null).Select(r => r.CorrelationId!.Value).Distinct().Count();

            // Visit segments: fold rows whose inter-event gap exceeds the chosen session gap.
            var visits = new List<ActivityVisitSegmentModel>();
            // Fold state: the open segment, its correlation ids and the previous row's time.
            ActivityVisitSegmentModel? current = null;
            var currentPages = new HashSet<Guid>();
            DateTime previous = default;
            foreach (var row in rows)
            {
                // A segment opens on the first row or when the quiet gap exceeds the limit; with
                // 1800 seconds, rows at 09:00, 09:20 and 10:00 give two visits, 09:00–09:20 with
                // two events and 10:00–10:00 with one, since 40 minutes passed.
                if (current == null || (row.Time - previous).TotalSeconds > gapSeconds)
                {
                    // The segment being closed gets its request count before the set is replaced.
                    if (current != null)
                        current.RequestCount = currentPages.Count;
                    current = new ActivityVisitSegmentModel
                    {
                        StartUtc = DateTime.SpecifyKind(row.Time, DateTimeKind.Utc),
                        EndUtc = DateTime.SpecifyKind(row.Time, DateTimeKind.Utc)
                    };
                    visits.Add(current);
                    // Each segment gets its own set, so a correlation id that spans two visits is
                    // counted in both.
                    currentPages = new HashSet<Guid>();
                }

                current.EndUtc = DateTime.SpecifyKind(row.Time, DateTimeKind.Utc);
                current.EventCount++;
                if (row.CorrelationId != null)
                    currentPages.Add(row.CorrelationId.Value);
                previous = row.Time;
            }
            // The final segment is closed after the loop, since no later gap triggers it.
            if (current != null)
                current.RequestCount = currentPages.Count;

            detail.Visits = visits;
            detail.VisitCount = visits.Count;
            // Active time sums each visit's span and truncates to whole seconds; a single-event
            // visit adds 0, and gaps between visits are not counted.
            detail.ActiveSeconds = (int)visits.Sum(s => (s.EndUtc - s.StartUtc).TotalSeconds);

            // Only the components of API-layer rows go into the API call count.
            var apiCalls = ActivityApiCalls.Count(rows.Where(r => r.Layer == Layer.Api).Select(r => r.Component));
            detail.ApiCount = apiCalls.Invocations;
            detail.ApiIncompleteCount = apiCalls.Incomplete;
            detail.UiCount = rows.Count(r => r.Layer == Layer.Ui);
            detail.CoreCount = rows.Count(r => r.Layer == Layer.Model);

            // Named UI/business journey only. API call rows are left out and counted once as a
            // single aggregate row.
            detail.TopComponents = rows
                .Where(r => !ActivityApiCalls.IsApiCallRow(r.Component))
                .GroupBy(r => r.Component ?? "(none)")
                .Select(g => new ActivityLabelCountModel { Label = g.Key, Count = g.Count() })
                .Concat(apiCalls.Invocations > 0
                    ? new[] { new ActivityLabelCountModel { Label = "API calls", Count = apiCalls.Invocations } }
                    : Array.Empty<ActivityLabelCountModel>())
                .OrderByDescending(c => c.Count).ThenBy(c => c.Label)
                .Take(TopBreakdownCount)
                .ToList();

            // Performance counts in three bands. Unparseable rows read as 0 seconds and count as normal.
            var parsedRows = rows.Select(r => (Row: r, Performance: ParsePerformanceSeconds(r.Performance))).ToList();
            // Bands use the parsed seconds; for example "00:00:04.5" is 4.5 seconds and counts as
            // attention, and exactly 7.0 counts as problematic.
            foreach (var x in parsedRows)
            {
                if (x.Performance >= PerfProblematicSeconds)
                    detail.PerfProblematic++;
                else if (x.Performance >= PerfAttentionSeconds)
                    detail.PerfAttention++;
                else
                    detail.PerfNormal++;
            }

            // Each slow call reports whether the same component.method was run elsewhere in the
            // day, so a once-only outlier reads differently from a call that is always slow.
            var perMethod = ActivityCallStats.PerMethod(
                parsedRows.Select(x => (x.Row.Component, x.Row.Method, x.Performance)), PerfAttentionSeconds);

            // Only calls of 3 seconds or more qualify, slowest first; ties keep time order because
            // LINQ ordering is stable over the time-ordered rows. The perMethod lookup uses the
            // same Component and Method pair that was passed to PerMethod for every parsed row.
            detail.SlowestCalls = parsedRows
                .Where(x => x.Performance >= PerfAttentionSeconds)
                .OrderByDescending(x => x.Performance)
                .Take(SlowestCallCount)
                .Select(x => new ActivitySlowCallModel
                {
                    TimeUtc = DateTime.SpecifyKind(x.Row.Time, DateTimeKind.Utc),
                    Component = x.Row.Component,
                    Method = x.Row.Method,
                    Performance = x.Row.Performance,
                    Seconds = Math.Round(x.Performance, 2),
                    SameCount = perMethod[ActivityCallStats.Key(x.Row.Component, x.Row.Method)].Count,
                    SameSlowCount = perMethod[ActivityCallStats.Key(x.Row.Component, x.Row.Method)].SlowCount
                })
                .ToList();

            // Null or empty values group under "(none)", and each list keeps its 25 largest
            // groups.
            detail.Frontends = BuildContextCounts(rows.Select(r => r.Frontend));
            detail.RemoteAddresses = BuildContextCounts(rows.Select(r => r.RemoteAddress));
            detail.UserAgents = BuildContextCounts(rows.Select(r => r.UserAgent));

            // Every proxy seen that day is kept, uncapped, ordered by how many rows it acted on.
            detail.Proxies = rows.Where(r => r.ProxyId != null)
                .GroupBy(r => r.ProxyId!.Value)
                .Select(g => new ActivityProxyModel { ProxyId = g.Key, Count = g.Count() })
                .OrderByDescending(p => p.Count)
                .ToList();

            // Names are resolved after all log work and come from the main context.
            await ResolveOneAccountNameAsync(detail, cancellationToken);
            await ResolveProxyNamesAsync(detail.Proxies, cancellationToken);

            return detail;
        }

        /// <summary>
        /// The stored performance time span, in seconds. 0 when unparseable.
        /// </summary>
        private static double ParsePerformanceSeconds(string? performance)
            => TimeSpan.TryParse(performance, System.Globalization.CultureInfo.InvariantCulture, out var span)
                ? span.TotalSeconds
                : 0;

        /// <summary>
        /// Ties in count are broken by label, so the top 25 are chosen deterministically.
        /// </summary>
        private static List<ActivityLabelCountModel> BuildContextCounts(IEnumerable<string?> values)
            => values
                .GroupBy(v => string.IsNullOrEmpty(v) ? "(none)" : v)
                .Select(g => new ActivityLabelCountModel { Label = g.Key, Count = g.Count() })
                .OrderByDescending(c => c.Count).ThenBy(c => c.Label)
                .Take(ContextListCount)
                .ToList();

        private async Task ResolveOneAccountNameAsync(ActivityPersonDayDetailModel detail, CancellationToken cancellationToken)
        {
            // A single account lookup; the person fields are projected through the navigation and
            // come back null when no person is linked.
            var account = await _db.Set<CORAccount>().AsNoTracking()
                .Where(a => a.Id == detail.AccountId)
                .Select(a => new { a.Login, a.IndId, PreferredName = a.Ind!.PreferredName, First = a.Ind.FirstName, Last = a.Ind.LastName })
                .FirstOrDefaultAsync(cancellationToken);

            if (account != null)
            {
                // A linked person gives the preferred name, or first and last joined and trimmed;
                // a missing or non-positive IndId gives the login. An account that is not found
                // leaves the name unset.
                detail.AccountName = account.IndId > 0
                    ? account.PreferredName ?? (account.First + " " + account.Last).Trim()
                    : account.Login;
            }
        }

        /// <summary>
        /// Resolve proxy ids to names from CORInd. Resolved on the main context, not the logs
        /// context, because CORInd lives there.
        /// </summary>
        private async Task ResolveProxyNamesAsync(IReadOnlyCollection<ActivityProxyModel> proxies, CancellationToken cancellationToken)
        {
            // Returning early avoids a database round trip with an empty id list.
            if (proxies.Count == 0)
                return;

            var ids = proxies.Select(p => p.ProxyId).Distinct().ToList();

            var names = await _db.Set<CORInd>().AsNoTracking()
                .Where(i => ids.Contains(i.Id))
                .Select(i => new { i.Id, i.PreferredName, i.FirstName, i.LastName })
                .ToListAsync(cancellationToken);

            // For example, a null preferred name with FirstName null and LastName "Smith" yields
            // "Smith", because concatenating null adds nothing and Trim removes the space.
            var nameLookup = names.ToDictionary(n => n.Id, n => n.PreferredName ?? (n.FirstName + " " + n.LastName).Trim());

            foreach (var p in proxies)
            {
                // Proxies with no matching person keep no name.
                if (nameLookup.TryGetValue(p.ProxyId, out var name))
                    p.Name = name;
            }
        }
        #endregion

        #region Query construction and aggregation

        /// <summary>
        /// The shared filter: traffic in the range that belongs to an account, optionally without
        /// local addresses and the support account.
        /// </summary>
        private IQueryable<SYSApiUsage> BuildFilteredQuery(DateTime fromUtc, DateTime toUtc, ActivityFilterModel filter)
        {
            // AccountId always: a person-day is only a person day if there is a person.
            var query = _logsDb.Set<SYSApiUsage>().AsNoTracking()
                .Where(x => x.Time >= fromUtc && x.Time < toUtc && x.AccountId != null);

            // Rows with a null address are kept, and only the listed loopback strings are removed.
            if (filter.ExcludeLocal)
                query = query.Where(x => x.RemoteAddress == null || !LoopbackAddresses.Contains(x.RemoteAddress));

            // Only the single control account is removed; every other account stays.
            if (filter.ExcludeSupport)
                query = query.Where(x => x.AccountId != SupportAccountId);

            return query;
        }

        /// <summary>
        /// Session visits per person-day: a new visit starts whenever the quiet gap since the
        /// previous call exceeds the session gap, counted in SQL. The exclusions arrive as parameters.
        /// </summary>
        private async Task<List<ActivityVisitRow>> GetVisitCountsAsync(
            ActivityFilterModel filter,
            DateTime fromUtc,
            DateTime toUtc,
            int gapMinutes,
            CancellationToken cancellationToken)
        {
            // Positional parameters are {0} from, {1} to and {2} gap seconds; each later
            // placeholder takes its number from args.Count, so the text and the list have to grow
            // together.
            var args = new List<object> { fromUtc, toUtc, gapMinutes * 60 };
            var where = "x.Time >= {0} AND x.Time < {1} AND x.AccountId IS NOT NULL";

            // With no earlier additions, the support id becomes parameter {3}.
            if (filter.ExcludeSupport)
            {
                where += $" AND x.AccountId <> {{{args.Count}}}";
                args.Add(SupportAccountId);
            }

            if (filter.ExcludeLocal)
            {
                // Placeholders are numbered before the addresses are appended, giving {4}, {5} and
                // {6} when support is excluded and {3}, {4} and {5} otherwise.
                var placeholders = string.Join(", ",
                    LoopbackAddresses.Select((_, i) => $"{{{args.Count + i}}}"));
                where += $" AND (x.RemoteAddress IS NULL OR x.RemoteAddress NOT IN ({placeholders}))";
                args.AddRange(LoopbackAddresses);
            }

            // LAG finds the previous call for the same account and date in Time, Id order; the
            // first row has no previous value, so its comparison is not true and it scores 0.
            // Visits is therefore 1 plus the number of gaps over the limit.
            var sql = $@"
SELECT AccountId, Day, 1 + SUM(NewVisit) AS Visits
FROM (
    SELECT x.AccountId AS AccountId,
           CAST(x.Time AS date) AS Day,
           CASE WHEN DATEDIFF(SECOND,
                              LAG(x.Time) OVER (PARTITION BY x.AccountId, CAST(x.Time AS date) ORDER BY x.Time, x.Id),
                              x.Time) > {{2}} THEN 1 ELSE 0 END AS NewVisit
    FROM SYSApiUsage x
    WHERE " + where + @"
) s
GROUP BY AccountId, Day";

            // EF Core sends each {n} as a database parameter; the result columns AccountId, Day
            // and Visits map onto ActivityVisitRow by name.
            return await _logsDb.Database.SqlQueryRaw<ActivityVisitRow>(sql, args.ToArray()).ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Distinct people per day, optionally zero-filled across the whole range so the chart reads
        /// correctly when days with no activity exist.
        /// </summary>
        private static List<ActivityDayCountModel> BuildDailyCounts(
            IEnumerable<DateTime> activeDays,
            DateTime fromUtc,
            DateTime toUtc,
            bool fillGaps)
        {
            // Each input date is one person-day, so the count per date is the number of distinct
            // people.
            var byDay = activeDays.GroupBy(d => d.Date).ToDictionary(g => g.Key, g => g.Count());
            var result = new List<ActivityDayCountModel>();

            // Without gap filling, only days that had activity are returned, in ascending order.
            if (!fillGaps)
            {
                foreach (var day in byDay.Keys.OrderBy(d => d))
                    result.Add(new ActivityDayCountModel { Day = DateTime.SpecifyKind(day, DateTimeKind.Utc), UserCount = byDay[day] });
                return result;
            }

            // Subtracting one tick keeps the end exclusive: Monday 00:00 to Thursday 00:00 yields
            // Monday through Wednesday, while Thursday 10:00 as the end adds Thursday.
            for (var day = fromUtc.Date; day <= toUtc.AddTicks(-1).Date; day = day.AddDays(1))
            {
                result.Add(new ActivityDayCountModel
                {
                    Day = DateTime.SpecifyKind(day, DateTimeKind.Utc),
                    UserCount = byDay.TryGetValue(day, out var count) ? count : 0
                });
            }
            return result;
        }

        /// <summary>
        /// Resolve account ids to names from CORAccount. Resolved on the main context, which holds
        /// CORAccount.
        /// </summary>
        private async Task ResolveAccountNamesAsync(IReadOnlyCollection<ActivityPersonDayModel> items, CancellationToken cancellationToken)
        {
            // Returning early avoids a database round trip with an empty id list.
            if (items.Count == 0)
                return;

            // The same account appears on many days, so ids are deduplicated before the IN query.
            var accountIds = items.Select(x => x.AccountId).Distinct().ToList();

            var accounts = await _db.Set<CORAccount>().AsNoTracking()
                .Where(a => accountIds.Contains(a.Id))
                .Select(a => new { a.Id, a.Login, a.IndId, PreferredName = a.Ind!.PreferredName, First = a.Ind.FirstName, Last = a.Ind.LastName })
                .ToListAsync(cancellationToken);

            // Account ids are unique, so ToDictionary cannot hit a duplicate key.
            var nameLookup = accounts.ToDictionary(a => a.Id, a =>
            {
                // A consumer account has no person, so the login is the only honest name for it.
                if (a.IndId == null || a.IndId <= 0)
                    return a.Login;
                // When PreferredName is null, the first and last names are joined and trimmed as
                // in ResolveOneAccountNameAsync.
                return a.PreferredName ?? (a.First + " " + a.Last).Trim();
            });

            foreach (var item in items)
            {
                // Every person-day row for an account gets the same resolved name; unmatched ids
                // keep none.
                if (nameLookup.TryGetValue(item.AccountId, out var name))
                    item.AccountName = name;
            }
        }
        #endregion
    }
}
