/*
 * Serves paged, filtered reads of the API and web log tables, plus every log and usage entry that
 * shares one correlation id. GetLogsAsync and GetWebLogsAsync pass their own entity set and
 * projection into the shared QueryAsync, which filters by time window, level, address, account and
 * keyword. A keyword flagged as a regex is matched in memory over a capped newest-first slice; a
 * plain keyword is filtered in the database query. Each returned page has its times marked as UTC
 * and its account names looked up from the main database after paging.
 */
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Attain.Contract.Models;
using Attain.Contract.Models.Logging;
using Attain.Core.Contract.Aspects;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Attain.Storage.Logging;
using Attain.Storage.Logging.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Admin;

[ServiceExport(typeof(ILogsAdminService), typeof(Contract.IAdminService), DependencyScope.Scoped)]
public class LogsAdminService : AdminService, ILogsAdminService
{
    /// <summary>
    /// Used when the filter gives no FromUtc, so an open request reads only the last 90 days.
    /// </summary>
    private const int DefaultWindowDays = 90;
    /// <summary>
    /// In regex mode, at most this many of the newest rows are fetched and matched.
    /// </summary>
    private const int RegexScanLimit = 5000;
    /// <summary>
    /// Limits each single match; running past it ends the request with a "regex-timeout" result.
    /// </summary>
    private static readonly TimeSpan RegexTimeout = TimeSpan.FromSeconds(1);

    /// <summary>
    /// ExcludeLocal drops rows whose RemoteAddress is one of these, while rows with a null address
    /// stay in.
    /// </summary>
    private static readonly string[] LoopbackAddresses = ["127.0.0.1", "::1", "0.0.0.0"];

    // account 1 is the support account
    private const int SupportAccountId = 1;

    /// <summary>
    /// Caps each of the four correlated reads separately, so one id can yield up to 2000 entries in
    /// all.
    /// </summary>
    private const int CorrelatedTakeLimit = 500;

    /// <summary>
    /// Kept as an expression tree so EF can translate the Select into the query and fetch only
    /// these columns.
    /// </summary>
    internal static readonly Expression<Func<SYSApiLog, LogItemModel>> ApiProjection = x => new LogItemModel
    {
        Id = x.Id,
        Level = x.Level,
        Message = x.Message,
        Frontend = x.Frontend,
        RemoteAddress = x.RemoteAddress,
        UserAgent = x.UserAgent,
        Time = x.Time,
        AccountId = x.AccountId,
        ProxyId = x.ProxyId,
        CorrelationId = x.CorrelationId
    };

    /// <summary>
    /// Web log rows have no Frontend column, so Frontend keeps its default on web items.
    /// </summary>
    internal static readonly Expression<Func<SYSWebLog, LogItemModel>> WebProjection = x => new LogItemModel
    {
        Id = x.Id,
        Level = x.Level,
        Message = x.Message,
        RemoteAddress = x.RemoteAddress,
        UserAgent = x.UserAgent,
        Time = x.Time,
        AccountId = x.AccountId,
        ProxyId = x.ProxyId,
        CorrelationId = x.CorrelationId
    };

    private readonly LogsDbContext _logsDb;
    private readonly AttainDbContext _db;

    public LogsAdminService(CoreDependencies coreDependencies, LogsDbContext logsDb, AttainDbContext db)
        : base(coreDependencies)
    {
        _logsDb = logsDb;
        _db = db;
    }

    [LogBefore("get logs")]
    public Task<PageableListModel<LogItemModel>> GetLogsAsync(PageableRequestModel<LogFilterModel> request, CancellationToken cancellationToken)
    {
        return QueryAsync(_logsDb.Set<SYSApiLog>(), request, ApiProjection, cancellationToken);
    }

    [LogBefore("get web logs")]
    public Task<PageableListModel<LogItemModel>> GetWebLogsAsync(PageableRequestModel<LogFilterModel> request, CancellationToken cancellationToken)
    {
        return QueryAsync(_logsDb.Set<SYSWebLog>(), request, WebProjection, cancellationToken);
    }

    /// <summary>
    /// Runs the four reads in sequence on the shared logs context, then marks every returned time
    /// as UTC.
    /// </summary>
    [LogBefore("get entries correlated to {correlationId}")]
    public async Task<CorrelatedEntriesModel> GetCorrelatedAsync(Guid correlationId, CancellationToken cancellationToken)
    {
        // the same gate as GetLogsAsync/GetWebLogsAsync - this reads the
        // very same database
        AccountContext.Service.ValidateFeature((int)Attain.Contract.Enums.FeatureType.SiteAdministrationEnabled);

        // the four reads run back-to-back on the one context
        var apiLogs = await Correlated(_logsDb.Set<SYSApiLog>(), correlationId).Select(ApiProjection).ToListAsync(cancellationToken);
        var webLogs = await Correlated(_logsDb.Set<SYSWebLog>(), correlationId).Select(WebProjection).ToListAsync(cancellationToken);
        var apiUsage = await Correlated(_logsDb.Set<SYSApiUsage>(), correlationId).Select(UsageAdminService.ApiProjection).ToListAsync(cancellationToken);
        var webUsage = await Correlated(_logsDb.Set<SYSWebUsage>(), correlationId).Select(UsageAdminService.WebProjection).ToListAsync(cancellationToken);

        // a raw EF read hands back Unspecified, and serialises with no
        // offset, which the browser then reads as local
        foreach (var item in apiLogs.Concat(webLogs))
            item.Time = DateTime.SpecifyKind(item.Time, DateTimeKind.Utc);

        foreach (var item in apiUsage.Concat(webUsage))
            item.Time = DateTime.SpecifyKind(item.Time, DateTimeKind.Utc);

        return new CorrelatedEntriesModel
        {
            CorrelationId = correlationId,
            ApiLogs = apiLogs,
            ApiUsage = apiUsage,
            WebLogs = webLogs,
            WebUsage = webUsage
        };
    }

    // the four log entities live in separate tables, so one query can't span them -
    // each is correlated separately
    private static IQueryable<TEntity> Correlated<TEntity>(IQueryable<TEntity> source, Guid correlationId)
        where TEntity : Evidence
    {
        // Sorting by Time, then Id, puts entries with equal timestamps in a stable order before
        // the cap picks the earliest 500.
        return source.AsNoTracking().Where(x => x.CorrelationId == correlationId).OrderBy(x => x.Time).ThenBy(x => x.Id).Take(CorrelatedTakeLimit);
    }

    /// <summary>
    /// Validates the feature gate and normalises paging, then takes one of two paths: regex
    /// matching in memory or a counted and paged database query.
    /// </summary>
    private async Task<PageableListModel<LogItemModel>> QueryAsync<TEntity>(IQueryable<TEntity> source, PageableRequestModel<LogFilterModel> request, Expression<Func<TEntity, LogItemModel>> projection, CancellationToken cancellationToken)
        where TEntity : Evidence, ILogEvidence
    {
        ArgumentNullException.ThrowIfNull(request);

        AccountContext.Service.ValidateFeature((int)Attain.Contract.Enums.FeatureType.SiteAdministrationEnabled);

        var filter = request.Data ?? new LogFilterModel();
        // Non-positive paging values fall back to defaults, so Take 0 and Skip -5 become take 100
        // and skip 0.
        var take = request.Take > 0 ? request.Take : 100;
        var skip = request.Skip > 0 ? request.Skip : 0;
        var fromUtc = filter.FromUtc ?? DateTime.UtcNow.AddDays(-DefaultWindowDays);

        var query = source.AsNoTracking()
            .Where(x => x.Time >= fromUtc);

        // ToUtc is an exclusive upper bound, while fromUtc is inclusive.
        if (filter.ToUtc.HasValue)
            query = query.Where(x => x.Time < filter.ToUtc.Value);

        if (filter.Levels != null)
        {
            // Blank entries are dropped and the rest trimmed. A non-null list holding only blanks
            // leaves levels empty, so no rows match.
            var levels = filter.Levels.Where(l => !string.IsNullOrWhiteSpace(l)).Select(l => l.Trim()).ToList();
            query = query.Where(x => x.Level != null && levels.Contains(x.Level));
        }

        if (filter.ExcludeLocal)
            query = query.Where(x => x.RemoteAddress == null || !LoopbackAddresses.Contains(x.RemoteAddress));

        if (filter.ExcludeSupport)
            query = query.Where(x => x.AccountId != SupportAccountId);

        var keyword = filter.Keyword?.Trim();
        // A keyword of only whitespace trims to empty, so neither the regex nor the plain keyword
        // filter is applied.
        var useRegex = filter.Regex && !string.IsNullOrEmpty(keyword);
        string measurements = null;

        if (useRegex)
        {
            // matched application-side over the narrowed time window
            Regex regex;
            try
            {
                regex = new Regex(keyword, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, RegexTimeout);
            }
            catch (ArgumentException)
            {
                // An invalid pattern returns an empty page flagged "invalid-regex" and does not
                // query the database.
                return new PageableListModel<LogItemModel> { Items = [], Count = 0, CountAll = 0, Measurements = "invalid-regex" };
            }

            // the window can still be millions of rows - cap the scan and report that the header
            // may undercount rather than materialising the lot
            var windowed = await query.OrderByDescending(x => x.Time).ThenByDescending(x => x.Id).Take(RegexScanLimit).Select(projection).ToListAsync(cancellationToken);

            // The check uses >=, so a window holding exactly 5000 rows is also flagged, even
            // though nothing was left out.
            if (windowed.Count >= RegexScanLimit)
                measurements = $"regex scanned newest {RegexScanLimit} entries";

            try
            {
                // A row counts as matched when either Message or UserAgent matches, and CountAll
                // covers only matches within the scanned slice.
                var matched = windowed.Where(c => (c.Message != null && regex.IsMatch(c.Message)) || (c.UserAgent != null && regex.IsMatch(c.UserAgent))).ToList();
                var countAll = matched.Count;
                // Paging happens in memory over the matches: with 35 matches, skip 20 and take 10
                // return items 21 to 30, with Count 10 and CountAll 35.
                var page = matched.Skip(skip).Take(take).ToList();

                // Marked as UTC for the same serialisation reason as the correlated entries.
                foreach (var item in page)
                    item.Time = DateTime.SpecifyKind(item.Time, DateTimeKind.Utc);

                // Names are looked up only for the returned page, not for every match.
                await ResolveAccountNamesAsync(page, cancellationToken);

                return new PageableListModel<LogItemModel>
                {
                    Items = page,
                    Count = page.Count,
                    CountAll = countAll,
                    Measurements = measurements
                };
            }
            catch (RegexMatchTimeoutException)
            {
                // Any single match that times out discards the whole result rather than returning
                // a partial page.
                return new PageableListModel<LogItemModel> { Items = [], Count = 0, CountAll = 0, Measurements = "regex-timeout" };
            }
        }

        if (!string.IsNullOrEmpty(keyword))
            query = query.Where(x => (x.Message != null && x.Message.Contains(keyword)) || (x.UserAgent != null && x.UserAgent.Contains(keyword)));

        // The total is counted over the full filtered query before paging, so CountAll is exact
        // here.
        var countAll2 = await query.CountAsync(cancellationToken);

        // Newest first, with Id breaking ties so that pages do not overlap or skip rows with equal
        // times.
        var items2 = await query.OrderByDescending(x => x.Time).ThenByDescending(x => x.Id)
            .Skip(skip)
            .Take(take)
            .Select(projection)
            .ToListAsync(cancellationToken);

        foreach (var item in items2)
            item.Time = DateTime.SpecifyKind(item.Time, DateTimeKind.Utc);

        await ResolveAccountNamesAsync(items2, cancellationToken);

        return new PageableListModel<LogItemModel>
        {
            Items = items2,
            Count = items2.Count,
            CountAll = countAll2,
            Measurements = measurements
        };
    }

    /// <summary>
    /// Fills AccountName in place on the given items, using one query on the main database for the
    /// distinct account ids.
    /// </summary>
    private async Task ResolveAccountNamesAsync(IReadOnlyCollection<LogItemModel> items, CancellationToken cancellationToken)
    {
        var accountIds = items.Where(x => x.AccountId.HasValue).Select(x => x.AccountId.Value).Distinct().ToList();

        // Skips the database round trip when no item has an account id.
        if (accountIds.Count == 0)
            return;

        var accounts = await _db.Set<CORAccount>().AsNoTracking()
            .Where(a => accountIds.Contains(a.Id))
            .Select(a => new
            {
                a.Id,
                a.Login,
                a.IndId,
                PreferredName = a.Ind.PreferredName,
                FirstName = a.Ind.FirstName,
                LastName = a.Ind.LastName
            })
            .ToListAsync(cancellationToken);

        // An account with no IndId, or an IndId of 0 or less, shows its Login. Otherwise it shows
        // PreferredName or, failing that, first and last name joined and trimmed, so a null last
        // name leaves no trailing space.
        var names = accounts.ToDictionary(
            a => a.Id,
            a => !a.IndId.HasValue || a.IndId.Value <= 0
                ? a.Login
                : (a.PreferredName ?? (a.FirstName + " " + a.LastName).Trim()));

        foreach (var item in items)
        {
            // Items whose account id is not found keep their AccountName unchanged.
            if (item.AccountId.HasValue && names.TryGetValue(item.AccountId.Value, out var name))
                item.AccountName = name;
        }
    }
}
