/*
 * Lists active individuals and accounts page by page, keeping only rows whose first, preferred and
 * last names, joined with spaces, contain every space-separated keyword word, ordered by last then
 * first name. It builds print data for one individual alongside the root organization account, and
 * returns a display title from an account or individual id, falling back to "Unknown". Proxy
 * methods delete and rebuild IndProxy rows from CORIndToInd reporting links, using
 * GetAllReportsIds to walk those links recursively. Synchronous methods block on their async
 * counterparts. ProcessSettings loads shared lookup data once, passes it to ProcessSetting for
 * each item, and returns the items sorted by Order.
 */
using System.Diagnostics;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility;

public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
{
    public async Task<ICollection<IndWithInfoModel>> GetActiveIndividualsPagedAsync(int skip = 0, int take = 50, string keyword = null)
    {
        // Negative skip becomes 0, and a zero or negative take falls back to a page of 50, so take
        // = -5 returns up to 50 rows.
        skip = Math.Max(skip, 0);
        take = take <= 0 ? 50 : take;

        // Splits on single spaces only, so two spaces between words also yield an empty entry.
        var words = string.IsNullOrWhiteSpace(keyword) ? [] : keyword.Trim().Split(' ').ToList();
        // When no words remain, the name filter is short-circuited and every open individual is
        // paged.
        var noKeyword = words.Count == 0;

        var allFromDb = await Db.Set<CORInd>()
             .Where(x => x.Status.Open)
             .Include(x => x.Status)
             .Include(x => x.Accounts)
             .Where(x => noKeyword || words.All(w => (x.FirstName + " " + x.PreferredName + " " + x.LastName).Contains(w)))
             .OrderBy(x => x.LastName)
             .ThenBy(x => x.FirstName)
             .Skip(skip)
             .Take(take)
             .ToListAsync();

        return allFromDb.Select(x => x.ToItemWithColor()).ToList();
    }

    public async Task<ICollection<IndWithInfoModel>> GetAllActiveAccountsAndIndividualsAsync(int skip = 0, int take = 50, string keyword = null)
    {
        skip = Math.Max(skip, 0);
        take = take <= 0 ? 50 : take;

        var words = string.IsNullOrWhiteSpace(keyword) ? [] : keyword.Trim().Split(' ').ToList();
        var noKeyword = words.Count == 0;

        // An account is listed if it belongs to an individual and either the account is active or
        // the individual's status is open, so an inactive account of an open individual still
        // appears; accounts without an IndId never do.
        var allFromDb = await Db.Set<CORAccount>()
             .Include(x => x.Ind)
             .Include(x => x.Ind.Status)
             .Where(x => x.IndId != null && (x.Active || x.Ind.Status.Open))
             .Where(x => noKeyword || words.All(w => (x.Ind.FirstName + " " + x.Ind.PreferredName + " " + x.Ind.LastName).Contains(w)))
             .OrderBy(x => x.Ind.LastName)
             .ThenBy(x => x.Ind.FirstName)
             .Skip(skip)
             .Take(take)
             .ToListAsync();

        return allFromDb.Select(x => x.ToItemWithColor()).ToList();
    }

#if false // another version (Affiliations, SysDefaults, OwnerTypeEnumeration exist nowhere): GetPrintDataAsync is built from IndividualsUtilityService.PrintData.cs
    public async Task<IndPrintModel> GetPrintDataAsync(int indId)
    {
        // Accounts is included twice so that both their Status and their Intends are loaded.
        var ind = await Db.Set<CORInd>()
                .Include(x => x.Status)
                .Include(x => x.Accounts)
                .ThenInclude(x => x.Status)
                .Include(x => x.Accounts)
                .ThenInclude(x => x.Intends)
                .SingleByIndId(indId);

        // The root organization account is queried before the null check, so a missing individual
        // still costs this query.
        var org = await Db.Set<CORAccount>()
                .Include(x => x.Status)
                .ThenInclude(x => x.Ind)
                .Include(x => x.Intends)
                .SingleByAccOwnerTypeAsync(SysDefaults.RootId, OwnerTypeEnumeration.Org);

        if (ind is null)
        {
            throw new Exception("Individual not found.");
        }
        return new IndPrintModel(ind, org, Utility.Affiliations.Get(indId), Utility.Affiliations.Get(indId, 1));
    }
#endif

    [LogBefore("get individual title for account id #{accountId}")]
    public string GetIndTitleByAccId(int? accountId)
    {
        // Both null and 0 are treated as no account.
        if (!accountId.HasValue || accountId == 0)
        {
            return "Unknown";
        }
        var acc = Db.Set<CORAccount>().SingleByAccId(accountId.Value, true);
        // A missing account maps to -1 and returns "Unknown".
        if ((acc?.Id ?? -1) == -1)
        {
            return "Unknown";
        }
        if (!acc.IndId.HasValue)
        {
            return acc.Login; //org account
        }
        // The individual is read in a separate query, and a dangling IndId also yields "Unknown".
        var ind = Db.Set<CORInd>().FirstOrDefault(x => x.Id == acc.IndId);
        return ind == null ? "Unknown" : ind.GetIndTitle();
    }

    [LogBefore("get individual title for individual id #{indId}")]
    public string GetIndTitleByIndId(int indId)
    {
        var ind = Db.Set<CORInd>().FirstOrDefault(x => x.Id == indId);
        return ind == null ? "Unknown" : ind.GetIndTitle();
    }

#if false // another version (Mask flags exist nowhere; IndProxy.Reports is a ProxyReportsMode): the proxy members are built from IndividualsUtilityService.Proxies.cs
    [LogBefore("create auto-proxy entries for IndId=#'{indId}', ProxyIndId=#'{proxyIndId}'.")]
    public async Task CreateAutoProxiesAsync(int indId, int proxyIndId)
    {

        // Individuals whose rows are copied to proxyIndId below; only those auto rows are cleared.
        var rebuiltReportsIds = Db.Set<CORIndToInd>().Where(x => x.ParentId == indId && (x.Role.Mask & Mask.Reports) != 0).Select(x => x.ChildId).ToList().SelectMany(c => GetAllReportsIds(c)).Distinct().ToList();
        var rebuiltIndIds = Db.Set<IndProxy>().Where(x => rebuiltReportsIds.Contains(x.ProxyIndId)).Select(x => x.IndId).Distinct().ToList();

        // Counts passes; each pass deletes at most 100 matching rows and saves, so one call
        // removes at most 500 × 100 = 50,000 rows before moving on.
        int stop = 0;

        do
        {
            var tobeProcessed = Db.Set<IndProxy>().Where(x => (x.Reports & Mask.Through) != 0 && (x.Reports & Mask.Direct) == 0 && rebuiltIndIds.Contains(x.IndId)).Where(x => x.ProxyIndId == proxyIndId).Take(100).ToList();
            if (tobeProcessed.Count > 0)
            {
                Db.Set<IndProxy>().RemoveRange(tobeProcessed);
                await Db.SaveChangesAsync();
            }
            else
            {
                stop++;
                break;
            }
            stop++;
        }
        while (stop < 500);

        // For each direct report of indId, every IndProxy held by anyone beneath that report is
        // copied to proxyIndId with the Through bit added, saving once per direct report.
        var existingDirectReports = Db.Set<CORIndToInd>().Where(x => x.ParentId == indId && (x.Role.Mask & Mask.Reports) != 0).ToList();
        foreach (var existing in existingDirectReports)
        {
            var intAllReportsIds = GetAllReportsIds(existing.ChildId);
            var intAllReports = Db.Set<IndProxy>()
                .Where(x => intAllReportsIds.Contains(x.ProxyIndId))
                .ToList();
            foreach (var report in intAllReports)
            {
                var newRecord = new IndProxy
                {
                    IndId = report.IndId,
                    Reports = report.Reports | Mask.Through,
                    ProxyIndId = proxyIndId
                };
                Db.Set<IndProxy>().Add(newRecord);
            }
            await Db.SaveChangesAsync();
        }

        // Include direct reports for the being added  proxy
        var directReports = Db.Set<CORIndToInd>().Where(x => x.ParentId == proxyIndId && (x.Role.Mask & Mask.Reports) != 0).ToList();
        foreach (var existing in directReports)
        {
            // Makes each direct report of proxyIndId a proxy for indId, with Reports set to
            // exactly Through and saved row by row.
            var insert = new IndProxy()
            {
                IndId = indId,
                Reports = Mask.Through,
                ProxyIndId = existing.ChildId
            };
            Db.Set<IndProxy>().Add(insert);
            await Db.SaveChangesAsync();
        }
    }

    [LogBefore("create auto-proxy entries for IndId=#'{indId}', ProxyIndId=#'{proxyIndId}'.")]
    public void CreateAutoProxies(int indId, int proxyIndId)
    {
        CreateAutoProxiesAsync(indId, proxyIndId).GetAwaiter().GetResult();
    }

    [LogBefore("recreate the entire proxy table based on changes since {checkPoint}.")]
    public async Task RecreateEntireProxyAsync(DateTime checkPoint)
    {
        var modified = Db.Set<CORIndToIndHistory>()
            .Where(x => x.ModifiedAt >= checkPoint);

        var allAddedOrModified = await modified.ToListAsync();
        // Ids from both sides of every link changed since the checkpoint.
        var indIds = allAddedOrModified.Select(x => x.ChildId).Concat(allAddedOrModified.Select(x => x.ParentId)).Distinct();

        // The rebuild runs only if some proxy row refers to one of those ids.
        if ((await Db.Set<IndProxy>().AnyAsync(x => indIds.Contains(x.IndId) || indIds.Contains(x.ProxyIndId))))
        {
            // Deletes in the database directly, without loading or tracking rows, only rows whose
            // Reports is exactly World | Replicate.
            await Db.Set<IndProxy>().Where(x => x.Reports == (Mask.World | Mask.Replicate)).ExecuteDeleteAsync();

            // Rows with Reports exactly Direct | Through are materialized first, so the deletions
            // done by CreateAutoProxiesAsync cannot change this list while it is replayed.
            var directReports = await Db.Set<IndProxy>().Where(x => x.Reports == (Mask.Direct | Mask.Through)).ToListAsync();
            foreach (var existing in directReports) //recreate auto proxies step by step for each direct report
            {
                await CreateAutoProxiesAsync(existing.IndId, existing.ProxyIndId);
            }
        }
    }

    [LogBefore("recreate the entire proxy table based on changes since {checkPoint}.")]
    public void RecreateEntireProxy(DateTime checkPoint)
    {
        RecreateEntireProxyAsync(checkPoint).GetAwaiter().GetResult();
    }

#endif
    [LogBefore("get all reports ids for IndId=#{indId}")]
    public async Task<ICollection<int>> GetAllReportsIdsAsync(int indId)
    {
        // The list is shared through the recursion as both the result and the set of visited ids.
        var allReportsIds = new List<int>();
        await GetReportsRecursivelyAsync(indId, allReportsIds);
        return allReportsIds.Distinct().ToList();
    }

    [LogBefore("get all reports ids for IndId=#{indId}")]
    public ICollection<int> GetAllReportsIds(int indId)
    {
        return GetAllReportsIdsAsync(indId).GetAwaiter().GetResult();
    }

    [LogBefore("get direct report ids for ManagerId=#{managerId}")]
    public async Task<ICollection<int>> GetDirectReportIdsAsync(int managerId)
    {
        // Uses exact mask equality, so a link whose role mask has Reports plus other bits is left
        // out here, though the bit test in GetReportsRecursivelyAsync includes it.
        return await Db.Set<CORIndToInd>()
            .AsNoTracking()
            .Where(link => link.ParentId == managerId && link.Role.Mask == Role.Manager)
            .Select(link => link.ChildId)
            .Distinct()
            .ToListAsync();
    }

    [LogBefore("get manager ids batch")]
    public async Task<IReadOnlyDictionary<int, IReadOnlyList<int>>> GetManagerIdsBatchAsync(int[] indIds)
    {
        // An empty array returns an empty dictionary without querying.
        if (indIds.Length == 0) return new Dictionary<int, IReadOnlyList<int>>();

        var relations = await Db.Set<CORIndToInd>()
            .AsNoTracking()
            .Where(rel => indIds.Contains(rel.ChildId) && (rel.Role.Mask & Role.Manager) != 0)
            .ToListAsync();

        // Individuals with no reporting link are absent from the dictionary, and one with two
        // managers maps to both, for example 7 → [3, 9].
        return relations
            .GroupBy(rel => rel.ChildId)
            .ToDictionary(
                rel => rel.Key,
                rel => (IReadOnlyList<int>)rel.Select(r => r.ParentId).ToArray());
    }

    /// <summary>
    /// Depth-first with one query per visited individual; with a cycle 1 → 2 → 1, starting at 1
    /// adds 2, then adds 1 while visiting 2, and stops at 2, so the start can appear in its own
    /// result.
    /// </summary>
    private async Task GetReportsRecursivelyAsync(int managerId, List<int> allReportsIds)
    {
        // Step 1: Get direct reports for the given managerId
        var directReports = await Db.Set<CORIndToInd>().Where(rel => rel.ParentId == managerId && (rel.Role.Mask & Role.Manager) != 0).Select(rel => rel.ChildId).ToListAsync();

        // Step 2: Recursively fetch reports for each direct report
        foreach (var reportId in directReports)
        {
            // Add the direct report to the list
            if (!allReportsIds.Contains(reportId))
            {
                // Added before recursing, which is what stops a cycle back to this id.
                allReportsIds.Add(reportId);
                // Recursively call for each report
                await GetReportsRecursivelyAsync(reportId, allReportsIds);
            }
        }
    }

    [LogBefore("process account default settings.")]
    public ICollection<AccountDefaultSettingModel> ProcessSettings(ICollection<AccountDefaultSettingModel> settings)
    {
        Log.Info("Requested to process account default settings.");

        var stopWatch = new Stopwatch();
        stopWatch.Start();

        // Lookups are loaded once here and shared by every item instead of per setting.
        var layoutItems = Utility.Licenses.GetLayoutItems(null);
        var summaryPayoutTemplates = Utility.Templates.GetAchSummaryTemplates();
        var modes = GetNestedLayoutModes();
        var favorites = Db.Set<REFFavorite>().Where(f => f.Category == "Achievements").ToList();

        foreach (var item in settings)
        {
            ProcessSetting(item, layoutItems, summaryPayoutTemplates, modes, favorites);
        }

        // Returns a new sorted list, leaving the input order untouched; OrderBy is stable, so
        // items with equal Order keep their input order.
        var sorted = settings.OrderBy(x => x.Order).ToList();

        stopWatch.Stop();
        Log.TraceApi(GetType().Name, Utils.GetMethodName(), stopWatch.Elapsed);
        return sorted;
    }
}
