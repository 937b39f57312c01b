/*
 * Serves admin queries over the API and web usage log tables. Both public methods pass their table
 * and an entity-to-model projection to one generic routine, which checks feature access, then
 * applies the date, layer, local-address and support-account filters. It then searches either by
 * substring in the database or by regex in memory over a capped slice of the newest entries.
 * Results are ordered newest first with Id as a tiebreaker, paged, and marked as UTC. Last, they
 * get account names read from the main database, while the usage entries themselves come only from
 * the logs context.
 */
using Attain.Contract.Models;
using Attain.Contract.Models.Authentication;
using Attain.Contract.Models.Common;
using Attain.Contract.Models.Identity;
using Attain.Contract.Models.Logging;
using Attain.Core.Admin;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Services.Admin;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Attain.Storage.Enums;
using Attain.Storage.Logging;
using Attain.Storage.Logging.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Core.Admin
{
    /// <summary>
    /// Admin access to the central logging database (API and web usage entries).
    /// </summary>
    [ServiceExport(typeof(IUsageAdminService), typeof(IAdminService), DependencyScope.Scoped)]
    public class UsageAdminService (CoreDependencies coreDependencies, LogsDbContext logsDb, AttainDbContext db) : AdminService(coreDependencies), IUsageAdminService
    {
        /// <summary>
        /// Source of both usage tables; accounts are read through _db instead.
        /// </summary>
        private readonly LogsDbContext _logsDb = logsDb;
        private readonly AttainDbContext _db = db;

        // ---- API usage -----------------------------------------------------

        [LogBefore("get usage")]
        public Task<PageableListModel<UsageItemModel>> GetUsageAsync (PageableRequestModel<UsageFilterModel> request, CancellationToken cancellationToken) 
            => QueryAsync(_logsDb.Set<SYSApiUsage>(), request, ApiProjection, cancellationToken);

        /// <summary>
        /// Uses WebProjection, which never sets Frontend, so web results leave that field at its
        /// default.
        /// </summary>
        [LogBefore("get web usage")]
        public Task<PageableListModel<UsageItemModel>> GetWebUsageAsync (PageableRequestModel<UsageFilterModel> request, CancellationToken cancellationToken) 
            => QueryAsync(_logsDb.Set<SYSWebUsage>(), request, WebProjection, cancellationToken);

        // ---- shared paginated query execution ------------------------------

        private const int DefaultWindowDays = 90;
        /// <summary>
        /// Upper bound on rows loaded for a regex search; matches older than this slice are never
        /// seen.
        /// </summary>
        private const int RegexScanLimit = 5000;
        private static readonly TimeSpan RegexTimeout = TimeSpan.FromSeconds(1.0);
        /// <summary>
        /// Compared by exact string equality against RemoteAddress, so only these literal forms are
        /// excluded.
        /// </summary>
        private static readonly string[] LoopbackAddresses = ["127.0.0.1", "::1", "0.0.0.0"];
        /// <summary>
        /// The account excluded when ExcludeSupport is set.
        /// </summary>
        private const int SupportAccountId = 1;

        /// <summary>
        /// Access gating (feature 31) and filtering / keyword search / regex search /
        /// paging over a usage logging table.
        ///
        /// Keyword mode pushes Component/Method/Params/UserAgent contains filters to the database.
        /// Regex mode loads the newest 5000 filtered entries and evaluates the regex in memory
        /// with a 1s match timeout; an invalid pattern or a timeout returns an empty page.
        ///
        /// <param name="source">set for API or web usage.</param>
        /// <param name="request">take/skip paging plus filter.</param>
        /// <param name="projection">entity -> UsageItemModel.</param>
        /// <param name="cancellationToken">token.</param>
        /// </summary>
        private async Task<PageableListModel<UsageItemModel>> QueryAsync<TEntity> (IQueryable<TEntity> source, PageableRequestModel<UsageFilterModel> request, Expression<Func<TEntity, UsageItemModel>> projection, CancellationToken cancellationToken) where TEntity : Evidence, IUsageEvidence
        {
            // Runs before any query, so a request without feature 31 reads nothing.
            ArgumentNullException.ThrowIfNull(request);
            AccountContext.Service.ValidateFeature(31);

            var filter = request.Data ?? new UsageFilterModel();
            // Non-positive values fall back to defaults; for example, Take 0 and Skip -5 become
            // take 100 and skip 0.
            var take = request.Take > 0 ? request.Take : 100;
            var skip = request.Skip > 0 ? request.Skip : 0;
            // Without FromUtc, only the last 90 days are searched; ToUtc below is an exclusive
            // upper bound and is optional.
            var fromUtc = filter.FromUtc ?? DateTime.UtcNow.AddDays(-DefaultWindowDays);

            var query = source.AsNoTracking().Where(x => x.Time >= fromUtc);

            if (filter.ToUtc.HasValue)
                query = query.Where(x => x.Time < filter.ToUtc.Value);

            if (filter.Layers != null)
            {
                // A null list means no layer filter, but an empty list matches no rows because
                // Contains on it is always false.
                var layers = filter.Layers.Distinct().ToList();
                query = query.Where(x => layers.Contains(x.Layer));
            }

            // Rows with no recorded address are kept.
            if (filter.ExcludeLocal)
                query = query.Where(x => x.RemoteAddress == null || !LoopbackAddresses.Contains(x.RemoteAddress));

            if (filter.ExcludeSupport)
                query = query.Where(x => x.AccountId != SupportAccountId);

            // A whitespace-only keyword trims to empty and disables searching.
            var keyword = filter.Keyword?.Trim();
            string measurements = null;
            List<UsageItemModel> items;
            int countAll;

            // The regex path needs both the flag and a non-empty keyword; with the flag set and no
            // keyword, the database path runs unfiltered.
            if (filter.Regex && !string.IsNullOrEmpty(keyword))
            {
                Regex regex;
                try
                {
                    // An invalid pattern throws ArgumentException here, which yields an empty page
                    // tagged "invalid-regex" instead of an error.
                    regex = new Regex(keyword, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, RegexTimeout);
                }
                catch (ArgumentException)
                {
                    return new PageableListModel<UsageItemModel> { Items = new List<UsageItemModel>(), Count = 0, CountAll = 0, Measurements = "invalid-regex" };
                }

                // Ordering before Take makes the slice the newest entries, and projecting in the
                // database means the regex sees the model's fields.
                var candidates = await query
                    .OrderByDescending(x => x.Time)
                    .ThenByDescending(x => x.Id)
                    .Take(RegexScanLimit)
                    .Select(projection)
                    .ToListAsync(cancellationToken);

                // The note appears only when the cap is reached, signalling that CountAll covers
                // the scanned slice rather than the whole table.
                if (candidates.Count >= RegexScanLimit)
                    measurements = $"regex scanned newest {RegexScanLimit} entries";

                try
                {
                    // The Where is lazy until ToList, so a per-call match timeout surfaces inside
                    // this try and produces an empty "regex-timeout" page.
                    var matches = candidates.Where(c =>
                        (c.Component != null && regex.IsMatch(c.Component)) ||
                        (c.Method != null && regex.IsMatch(c.Method)) ||
                        (c.Params != null && regex.IsMatch(c.Params)) ||
                        (c.UserAgent != null && regex.IsMatch(c.UserAgent))).ToList();
                    // Total matches before paging; for example, 37 matches with skip 20 and take
                    // 10 give CountAll 37 and items 21 to 30.
                    countAll = matches.Count;
                    items = matches.Skip(skip).Take(take).ToList();
                }
                catch (RegexMatchTimeoutException)
                {
                    return new PageableListModel<UsageItemModel> { Items = new List<UsageItemModel>(), Count = 0, CountAll = 0, Measurements = "regex-timeout" };
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(keyword))
                {
                    query = query.Where(x =>
                        (x.Component != null && x.Component.Contains(keyword)) ||
                        (x.Method != null && x.Method.Contains(keyword)) ||
                        (x.Params != null && x.Params.Contains(keyword)) ||
                        (x.UserAgent != null && x.UserAgent.Contains(keyword)));
                }

                // Counted on the same filtered query before paging, so CountAll is the full match
                // total; this costs a second round-trip.
                countAll = await query.CountAsync(cancellationToken);
                items = await query
                    .OrderByDescending(x => x.Time)
                    .ThenByDescending(x => x.Id)
                    .Skip(skip)
                    .Take(take)
                    .Select(projection)
                    .ToListAsync(cancellationToken);
            }

            // SpecifyKind only labels the stored value as UTC; it does not shift the time.
            foreach (var item in items)
                item.Time = DateTime.SpecifyKind(item.Time, DateTimeKind.Utc);

            // Runs after paging, so only accounts on this page are looked up.
            await ResolveAccountNamesAsync(items, cancellationToken);

            // Count is the page size, CountAll the total, and Measurements stays null unless the
            // regex cap was hit.
            return new PageableListModel<UsageItemModel> { Items = items, Count = items.Count, CountAll = countAll, Measurements = measurements };
        }

        /// <summary>Joins resolved account names onto usage items.</summary>
        private async Task ResolveAccountNamesAsync (IReadOnlyCollection<UsageItemModel> items, CancellationToken cancellationToken)
        {
            // Items with no account are skipped, and duplicates collapse so each account is
            // fetched once.
            var accountIds = items.Where(x => x.AccountId.HasValue).Select(x => x.AccountId.Value).Distinct().ToList();
            if (accountIds.Count == 0)
                return;

            // A single query fetches every needed account, with the individual's name fields
            // joined in.
            var accounts = await _db.Set<CORAccount>()
                .AsNoTracking()
                .Where(a => accountIds.Contains(a.Id))
                .Select(a => new { a.Id, a.Login, a.IndId, a.Ind.PreferredName, a.Ind.FirstName, a.Ind.LastName })
                .ToListAsync(cancellationToken);

            // An account linked to an individual (IndId above 0) uses PreferredName, or else first
            // and last names joined and trimmed; otherwise it uses Login. For example, a null
            // PreferredName with FirstName "Ann" and a null LastName gives "Ann". An empty
            // PreferredName is kept, since ?? only replaces null.
            var names = accounts.ToDictionary(a => a.Id, a =>
                a.IndId.HasValue && a.IndId.Value > 0
                    ? a.PreferredName ?? (a.FirstName + " " + a.LastName).Trim()
                    : a.Login);

            foreach (var item in items)
            {
                // Items whose account was not found keep whatever AccountName they already had.
                if (item.AccountId.HasValue && names.TryGetValue(item.AccountId.Value, out var name))
                    item.AccountName = name;
            }
        }

        // ---- entity -> DTO projection --------------------------------------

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
        /// Same mapping as ApiProjection except that Frontend is not mapped.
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
    }
}
