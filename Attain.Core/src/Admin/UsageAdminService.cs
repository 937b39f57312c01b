/*
 * Serves paged, newest-first reads of recorded API and web usage entries to an administrator. Both
 * public methods pass their own table and a matching projection to one generic query routine. That
 * routine checks the view feature, applies a time window and the optional filters, then either
 * counts and pages in SQL or, for a regex keyword, loads a bounded slice of the newest rows and
 * matches them in memory. Each returned page then gets account names looked up from the main
 * database, which is why the service holds two contexts: one for usage entries and one for
 * accounts.
 */
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Attain.Contract.Models;
using Attain.Contract.Models.Logging;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Attain.Storage.Logging;
using Attain.Storage.Logging.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Admin;

/// <summary>
/// implementation of IUsageAdminService — page-level reads over the SYSApiUsage /
/// SYSWebUsage evidence tables. The owner gets a real administrative page rather than a
/// query string.
/// </summary>
[ServiceExport(typeof(IUsageAdminService), typeof(IAdminService), DependencyScope.Scoped)]
public class UsageAdminService(
  CoreDependencies coreDependencies,
  LogsDbContext logsDb,
  AttainDbContext db) : AdminService(coreDependencies), IUsageAdminService
{
  /// <summary>
  /// Default rolling window (days, UTC) when the query carries no explicit date range.
  /// Every query names its window, so the index seek stays bounded as the table grows.
  /// </summary>
  const int DefaultWindowDays = 90;

  /// <summary>
  /// Upper bound on the rows a Regex query examines in SQL. .NET regex has no SQL-side
  /// equivalent, so the scan has to materialise rows; this cap (plus the per-call regex
  /// timeout) keeps that bounded. A match in an older row than this is simply not seen.
  /// </summary>
  const int RegexScanLimit = 5000;

  /// <summary>
  /// A single match that runs longer than this throws RegexMatchTimeoutException, which the regex
  /// path catches to return an empty page marked "regex-timeout".
  /// </summary>
  static readonly TimeSpan RegexTimeout = TimeSpan.FromSeconds(1);

  /// <summary>Loopback peers, excluded when ExcludeLocal is set.</summary>
  static readonly string[] LoopbackAddresses = { "127.0.0.1", "::1", "0.0.0.0" };

  /// <summary>
  /// Usage tables are read through this context only, while the main context below serves only the
  /// account name lookup.
  /// </summary>
  readonly LogsDbContext _logsDb = logsDb;

  readonly AttainDbContext _db = db;

  // built once: used only as EF Core expression-tree projections
  internal static readonly Expression<Func<SYSApiUsage, UsageItemModel>> ApiProjection = x => new UsageItemModel
  {
    Id = x.Id,
    Layer = x.Layer,
    Component = x.Component,
    Method = x.Method,
    Params = x.Params,
    Performance = x.Performance,
    Frontend = x.Frontend,
    RemoteAddress = x.RemoteAddress,
    UserAgent = x.UserAgent,
    Time = x.Time,
    AccountId = x.AccountId,
    ProxyId = x.ProxyId,
    CorrelationId = x.CorrelationId
  };

  /// <summary>
  /// Matches ApiProjection except that Frontend is not copied, so web items keep the model's
  /// default Frontend.
  /// </summary>
  internal static readonly Expression<Func<SYSWebUsage, UsageItemModel>> WebProjection = x => new UsageItemModel
  {
    Id = x.Id,
    Layer = x.Layer,
    Component = x.Component,
    Method = x.Method,
    Params = x.Params,
    Performance = x.Performance,
    RemoteAddress = x.RemoteAddress,
    UserAgent = x.UserAgent,
    Time = x.Time,
    AccountId = x.AccountId,
    ProxyId = x.ProxyId,
    CorrelationId = x.CorrelationId
  };

  /// <summary>Account id of the support account, excluded when ExcludeSupport is set.</summary>
  const int SupportAccountId = 1;

  /// <summary>
  /// Reads the API usage table; all filtering, paging and naming happen in QueryAsync.
  /// </summary>
  [LogBefore("get usage")]
  public Task<PageableListModel<UsageItemModel>> GetUsageAsync(
    PageableRequestModel<UsageFilterModel> request, CancellationToken cancellationToken) =>
    QueryAsync(
      _logsDb.Set<SYSApiUsage>(),
      request,
      ApiProjection,
      cancellationToken);

  /// <summary>
  /// Reads the web usage table with the web projection; it otherwise behaves exactly like
  /// GetUsageAsync.
  /// </summary>
  [LogBefore("get web usage")]
  public Task<PageableListModel<UsageItemModel>> GetWebUsageAsync(
    PageableRequestModel<UsageFilterModel> request, CancellationToken cancellationToken) =>
    QueryAsync(
      _logsDb.Set<SYSWebUsage>(),
      request,
      WebProjection,
      cancellationToken);

  /// <summary>
  /// Shared paged read: filter in SQL (or an in-place regex scan), order newest first with
  /// a deterministic key, bound the page before materialising and project storage to model
  /// fields with EF Core projection.
  /// </summary>
  async Task<PageableListModel<UsageItemModel>> QueryAsync<TEntity>(
    IQueryable<TEntity> source,
    PageableRequestModel<UsageFilterModel> request,
    Expression<Func<TEntity, UsageItemModel>> projection,
    CancellationToken cancellationToken)
    where TEntity : Evidence, IUsageEvidence
  {
    // A null request throws here, before the feature check or any query.
    ArgumentNullException.ThrowIfNull(request);

    // Runs before any usage table is queried.
    AccountContext.Service.ValidateFeature((int)Attain.Contract.Enums.FeatureType.SiteAdministrationEnabled);

    var filter = request.Data ?? new UsageFilterModel();
    // A Take of zero or less becomes 100 and a negative Skip becomes 0, so Take 0, Skip -5 reads
    // the first 100 rows. No upper cap is applied to Take.
    var take = request.Take > 0 ? request.Take : 100;
    var skip = request.Skip > 0 ? request.Skip : 0;

    // Resolve the window once: an explicit range wins, otherwise a bounded rolling
    // window, so the seek stays inside a known slice of the table.
    var fromUtc = filter.FromUtc ?? DateTime.UtcNow.AddDays(-DefaultWindowDays);

    // filter in the view — the time window on the shared Time index, the exact
    // columns on their indexes.
    var queryable = source.AsNoTracking().Where(x => x.Time >= fromUtc);

    if (filter.ToUtc.HasValue)
    {
      // The upper bound is exclusive, and a ToUtc at or before the window start yields an empty
      // page.
      queryable = queryable.Where(x => x.Time < filter.ToUtc.Value);
    }

    if (filter.Layers != null)
    {
      // A non-null but empty Layers list matches no rows at all, while null leaves layers
      // unfiltered.
      var layers = filter.Layers.Distinct().ToList();
      queryable = queryable.Where(x => layers.Contains(x.Layer));
    }

    if (filter.ExcludeLocal)
    {
      // Rows with no address are kept explicitly. Only these three exact strings count as
      // loopback.
      queryable = queryable.Where(
        x => x.RemoteAddress == null ||
        !LoopbackAddresses.Contains(x.RemoteAddress));
    }

    // Support's own requests are instrumentation (the admin UI and license
    // validation), not tenant signal a platform operator wants.
    if (filter.ExcludeSupport)
    {
      queryable = queryable.Where(x => x.AccountId != SupportAccountId);
    }

    // A whitespace-only keyword trims to empty and so applies no text filter on either path.
    var keyword = filter.Keyword?.Trim();

    // free text. Regex cannot be expressed as SQL, so that path scans the newest rows
    // with the .NET regex (bounded + timed out); everything else is a column match.
    string? measurements = null;

    // With Regex set but no keyword, control skips this branch and the unfiltered column path
    // runs.
    if (filter.Regex && !string.IsNullOrEmpty(keyword))
    {
      Regex pattern;

      try
      {
        // Matching ignores case. A malformed pattern throws ArgumentException, which is turned
        // into an empty page marked "invalid-regex".
        pattern = new Regex(keyword,
          RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, RegexTimeout);
      }
      catch (ArgumentException)
      {
        return new PageableListModel<UsageItemModel>
        {
          Items = new List<UsageItemModel>(),
          Count = 0,
          CountAll = 0,
          Measurements = "invalid-regex"
        };
      }

      // The scan uses the same newest-first order and Id tiebreak as the SQL path, and Take runs
      // in SQL before projection, so at most the newest 5000 filtered rows are loaded.
      var candidates = await queryable
        .OrderByDescending(x => x.Time)
        .ThenByDescending(x => x.Id)
        .Take(RegexScanLimit)
        .Select(projection)
        .ToListAsync(cancellationToken);

      // Exactly 5000 rows also sets the note, even when no older rows exist.
      if (candidates.Count >= RegexScanLimit)
      {
        measurements = $"regex scanned newest {RegexScanLimit} entries";
      }

      List<UsageItemModel> matched;

      try
      {
        // A row matches if any of these four fields matches; && binds tighter than ||.
        // RemoteAddress and Frontend are never searched.
        matched = candidates.Where(
          c => c.Component != null && pattern.IsMatch(c.Component) ||
          c.Method != null && pattern.IsMatch(c.Method) ||
          c.Params != null && pattern.IsMatch(c.Params) ||
          c.UserAgent != null && pattern.IsMatch(c.UserAgent)).ToList();

        // Counts only matches inside the scanned slice. For example, if 5000 rows are scanned and
        // 120 match, then Skip 100 and Take 50 give Count 20 and CountAll 120.
        var countAll = matched.Count;

        var items = matched.Skip(skip).Take(take).ToList();

        foreach (var item in items)
        {
          item.Time = DateTime.SpecifyKind(item.Time, DateTimeKind.Utc);
        }

        await ResolveAccountNamesAsync(items, cancellationToken);

        return new PageableListModel<UsageItemModel>
        {
          Items = items,
          Count = items.Count,
          CountAll = countAll,
          Measurements = measurements
        };
      }
      catch (RegexMatchTimeoutException)
      {
        // A timeout on any row discards all matches found so far.
        return new PageableListModel<UsageItemModel>
        {
          Items = new List<UsageItemModel>(),
          Count = 0,
          CountAll = 0,
          Measurements = "regex-timeout"
        };
      }
    }

    if (!string.IsNullOrEmpty(keyword))
    {
      // Contains is translated to SQL, so unlike the regex path, case handling is left to the
      // database.
      queryable = queryable.Where(
        x => x.Component != null && x.Component.Contains(keyword) ||
        x.Method != null && x.Method.Contains(keyword) ||
        x.Params != null && x.Params.Contains(keyword) ||
        x.UserAgent != null && x.UserAgent.Contains(keyword));
    }

    // The count runs on the fully filtered query before paging, so CountAll covers every page. It
    // is a separate round trip from the page read.
    var countAllColumn = await queryable.CountAsync(cancellationToken);

    // The Id tiebreak keeps the order stable for rows with equal Time, so consecutive Skip/Take
    // pages neither overlap nor miss rows.
    var pageItems = await queryable
      .OrderByDescending(x => x.Time)
      .ThenByDescending(x => x.Id)
      .Skip(skip)
      .Take(take)
      .Select(projection)
      .ToListAsync(cancellationToken);

    // The stored time comes back with Kind Unspecified although it was written as a
    // UTC instant; stamp it as UTC so it serialises with a "Z".
    foreach (var item in pageItems)
    {
      item.Time = DateTime.SpecifyKind(item.Time, DateTimeKind.Utc);
    }

    // Names are looked up after paging, so only the accounts on this page are queried.
    await ResolveAccountNamesAsync(pageItems, cancellationToken);

    // Measurements is always null here, because only the regex branch sets it and that branch
    // always returns.
    return new PageableListModel<UsageItemModel>
    {
      Items = pageItems,
      Count = pageItems.Count,
      CountAll = countAllColumn,
      Measurements = measurements
    };
  }

  /// <summary>
  /// Attribute every stamped account id to a person name in one CORAccount/CORInd
  /// round-trip, falling back to the login for an account without a person. An id
  /// the query found no account for simply keeps no name.
  /// </summary>
  async Task ResolveAccountNamesAsync(
    IReadOnlyCollection<UsageItemModel> items,
    CancellationToken cancellationToken)
  {
    // Entries with no account are skipped, and duplicates are collapsed so each account is fetched
    // once.
    var accountIds = items
      .Where(x => x.AccountId.HasValue)
      .Select(x => x.AccountId!.Value)
      .Distinct()
      .ToList();

    // Skips the database round trip when the page carries no account ids.
    if (accountIds.Count == 0)
    {
      return;
    }

    var accounts = await _db.Set<CORAccount>()
      .AsNoTracking()
      .Where(a => accountIds.Contains(a.Id))
      .Select(a => new
      {
        a.Id,
        a.Login,
        a.IndId,
        PreferredName = a.Ind!.PreferredName,
        a.Ind!.FirstName,
        a.Ind!.LastName
      })
      .ToListAsync(cancellationToken);

    // Keys are account primary keys, so they are unique. With IndId above zero the name is
    // PreferredName, else "First Last" trimmed, so FirstName "Ana" with no LastName gives "Ana".
    // With IndId null or zero the login is used.
    var names = accounts.ToDictionary(
      a => a.Id,
      a => a.IndId is > 0
        ? a.PreferredName ?? $"{a.FirstName} {a.LastName}".Trim()
        : a.Login);

    foreach (var item in items)
    {
      // Items whose account was not found keep whatever AccountName they already had.
      if (item.AccountId is { } id && names.TryGetValue(id, out var name))
      {
        item.AccountName = name;
      }
    }
  }
}
