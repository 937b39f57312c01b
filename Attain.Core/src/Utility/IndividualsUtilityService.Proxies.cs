using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Module.AI.Contract;
using Attain.Storage.Entities;
using Attain.Contract.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
namespace Attain.Core.Utility;

public partial class IndividualsUtilityService : UtilityService, IIndividualsUtilityService
{
#if false // repeats IndividualsUtilityService.Reports.cs (only the proxy members below are built from this copy)
    public async Task<ICollection<IndWithInfoModel>> GetActiveIndividualsPagedAsync(int skip = 0, int take = 50, string keyword = null)
    {
        if (skip < 0) skip = 0;
        if (take <= 0) take = 50;

        var words = string.IsNullOrWhiteSpace(keyword)
            ? new List<string>()
            : keyword.Trim().Split(' ').ToList();

        var noKeyword = words.Count == 0;

        var data = await Db.Set<CORInd>()
            .Include(x => x.Status)
            .Include(x => x.Accounts)
            .Where(x => x.Status.Open)
            .Where(x => noKeyword || words.All(w => (x.FirstName + " " + x.PreferredName + " " + x.LastName).Contains(w)))
            .OrderBy(x => x.LastName).ThenBy(x => x.FirstName)
            .Skip(skip)
            .Take(take)
            .ToListAsync();

        return data.Select(x => x.ToItemWithColor()).ToList();
    }

    public async Task<ICollection<IndWithInfoModel>> GetAllActiveAccountsAndIndividualsAsync(int skip = 0, int take = 50, string keyword = null)
    {
        if (skip < 0) skip = 0;
        if (take <= 0) take = 50;

        var words = string.IsNullOrWhiteSpace(keyword)
            ? new List<string>()
            : keyword.Trim().Split(' ').ToList();

        var noKeyword = words.Count == 0;

        var data = await Db.Set<CORAccount>()
            .Include(x => x.Ind)
            .Include(x => x.Ind.Status)
            .Where(x => x.IndId.HasValue && (x.Active || x.Ind.Status.Open))
            .Where(x => noKeyword || words.All(w => (x.Ind.FirstName + " " + x.Ind.PreferredName + " " + x.Ind.LastName).Contains(w)))
            .OrderBy(x => x.Ind.LastName).ThenBy(x => x.Ind.FirstName)
            .Skip(skip)
            .Take(take)
            .ToListAsync();

        return data.Select(x => x.ToItemWithColor()).ToList();
    }

    public async Task<IndPrintModel> GetPrintDataAsync(int indId)
    {
        var licenses = Utility.Licenses.GetLayoutItems();
        var modes = GetUserLayoutModes();
        var model = await Utility.Summaries.GetPrintModelAsync(indId, licenses[0].Id, null, modes);
        return model;
    }

    [LogBefore("get individual title for account id #{accountId}")]
    public string GetIndTitleByAccId(int? accountId)
    {
        if (accountId == null || accountId == 0)
        {
            return "Unknown";
        }

        CORAccount person = Db.Set<CORAccount>().SingleByAccId(accountId.Value, true);

        if ((person?.Id ?? -1) == -1)
        {
            return "Unknown";
        }

        if (person.IndId == null)
        {
            return person.Login;
        }

        var ind = Db.Set<CORInd>()
            .FirstOrDefault(x => x.Id == person.IndId);

        if (ind == null)
        {
            return "Unknown";
        }

        return ind.GetIndTitle();
    }

    [LogBefore("get individual title for individual id #{indId}")]
    public string GetIndTitleByIndId(int indId)
    {
        var ind = Db.Set<CORInd>().FirstOrDefault(x => x.Id == indId);
        if (ind == null)
        {
            return "Unknown";
        }
        return ind.GetIndTitle();
    }

#endif
    [LogBefore("create auto-proxy entries for IndId=#'{indId}', ProxyIndId=#'{proxyIndId}'.")]
    public async Task CreateAutoProxiesAsync(int indId, int proxyIndId)
    {
        if (!Db.Set<IndProxy>().Any(x => x.IndId == indId && x.ProxyIndId == proxyIndId && x.Reports == ProxyReportsMode.Auto))
        {
            var proxy = new IndProxy { IndId = indId, ProxyIndId = proxyIndId, Reports = ProxyReportsMode.Auto };
            // first add the one-level relationship, unless the pair is held already (one row per pair, IX_IndProxy)
            if (!Db.Set<IndProxy>().Any(x => x.IndId == indId && x.ProxyIndId == proxyIndId))
                await Db.Set<IndProxy>().AddAsync(proxy);

            // search for direct reports of this ind that are managed by someone else
            var reportsIds = Db.Set<CORIndToInd>().Where(x => x.ParentId == indId && x.Role.Mask == Role.Manager).Select(x => x.ChildId);
            // find their existing proxies
            var SubreportsIds = Db.Set<IndProxy>().Where(x => (x.ProxyIndId == indId || x.IndId == proxyIndId) && reportsIds.Contains(x.IndId) && x.ProxyIndId != proxyIndId && x.Ind.Status.Open).Select(x => x.IndId);
            if (SubreportsIds.Any())
            {
                foreach (var subReport in SubreportsIds)
                {
                    if (!Db.Set<IndProxy>().Any(x => x.IndId == subReport && x.ProxyIndId == proxyIndId))
                    {
                        var subProxy = new IndProxy { IndId = subReport, ProxyIndId = proxyIndId, Reports = ProxyReportsMode.Auto };
                        // add the multi-level relationship
                        await Db.Set<IndProxy>().AddAsync(subProxy);
                    }
                }
            }

            // search for the manager of this ind if he is managed by someone
            var managersIds = Db.Set<CORIndToInd>().Where(x => x.ChildId == proxyIndId && x.Role.Mask == Role.Manager).Select(x => x.ParentId);
            var metricsIds = Db.Set<IndProxy>().Where(x => x.IndId == proxyIndId && (managersIds.Contains(x.ProxyIndId) || x.ProxyIndId == indId)).Select(x => x.ProxyIndId);
            if (metricsIds.Any())
            {
                foreach (var metric in metricsIds)
                {
                    if (!Db.Set<IndProxy>().Any(x => x.IndId == indId && x.ProxyIndId == metric))
                    {
                        var subProxy = new IndProxy { IndId = indId, ProxyIndId = metric, Reports = ProxyReportsMode.Auto };
                        // add the metric relationship
                        await Db.Set<IndProxy>().AddAsync(subProxy);
                    }
                }
            }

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
        var secLogs = Db.Set<CORIndToIndHistory>().Where(x => x.ModifiedAt >= checkPoint);
        var logs = await secLogs.ToListAsync();
        var indIds = logs.Select(x => x.ChildId).Concat(logs.Select(x => x.ParentId)).Distinct();

        var proxyExist = await Db.Set<IndProxy>().AnyAsync(x => indIds.Contains(x.IndId) || indIds.Contains(x.ProxyIndId));
        if (proxyExist)
        {
            // first clean up
            await Db.Set<IndProxy>().Where(x => x.Reports == ProxyReportsMode.Auto).ExecuteDeleteAsync();
            var oldProxies = await Db.Set<IndProxy>().Where(x => x.Reports == ProxyReportsMode.Include).ToListAsync();

            foreach (var item in oldProxies)
            {
                // second recreate
                await CreateAutoProxiesAsync(item.IndId, item.ProxyIndId);
            }
        }
    }

    [LogBefore("recreate the entire proxy table based on changes since {checkPoint}.")]
    public void RecreateEntireProxy(DateTime checkPoint)
    {
        RecreateEntireProxyAsync(checkPoint).GetAwaiter().GetResult();
    }

#if false // repeats IndividualsUtilityService.Reports.cs
    [LogBefore("get all reports ids for IndId=#{indId}")]
    public async Task<ICollection<int>> GetAllReportsIdsAsync(int indId)
    {
        var allReportsIds = new List<int>();
        await GetReportsRecursivelyAsync(indId, allReportsIds);

        return allReportsIds.Distinct().ToList();
    }

    [LogBefore("get all reports ids for IndId=#{indId}")]
    public ICollection<int> GetAllReportsIds(int indId)
    {
        var task = GetAllReportsIdsAsync(indId);
        return task.GetAwaiter().GetResult();
    }

    [LogBefore("get direct report ids for ManagerId=#{managerId}")]
    public async Task<ICollection<int>> GetDirectReportIdsAsync(int managerId)
    {
        return await Db.Set<CORIndToInd>().AsNoTracking()
            .Where(link => link.ParentId == managerId && (int)link.Role.Mask == (int)Roles.Manager)
            .Select(link => link.ChildId)
            .Distinct()
            .ToListAsync();
    }

    [LogBefore("get manager ids batch")]
    public async Task<IReadOnlyDictionary<int, IReadOnlyList<int>>> GetManagerIdsBatchAsync(int[] indIds)
    {
        if (indIds == null || indIds.Length == 0)
            return new Dictionary<int, IReadOnlyList<int>>();

        var rawData = await Db.Set<CORIndToInd>()
            .AsNoTracking()
            .Where(link => indIds.Contains(link.ChildId) && link.RoleId == (int)Roles.Manager)
            .Select(link => new { link.ChildId, link.ParentId })
            .Distinct()
            .ToListAsync();

        var grouped = rawData
            .GroupBy(x => x.ChildId)
            .ToDictionary(g => g.Key, IReadOnlyList<int> (g) => g.Select(x => x.ParentId).ToList());

        var result = indIds.ToDictionary(
            id => id,
            id => grouped.TryGetValue(id, out var managers) 
                ? (IReadOnlyList<int>)managers 
                : (IReadOnlyList<int>)[]
        );

        return result;
    }

    private async Task GetReportsRecursivelyAsync(int managerId, List<int> allReportsIds)
    {
        // 1. Get direct reports for the current manager
        var directReports = await GetDirectReportIdsAsync(managerId);
        var newReports = directReports.Where(id => !allReportsIds.Contains(id)).ToList();
        allReportsIds.AddRange(newReports);

        // 2. Loop through each direct report to see if they are also leads over someone else
        foreach (var reportId in newReports)
        {
            // RECURSIVE CALL: This "calls itself" until no new reports are found
            await GetReportsRecursivelyAsync(reportId, allReportsIds);
        }
    }

    [LogBefore("process account default settings.")]
    public ICollection<AccountDefaultSettingModel> ProcessSettings(ICollection<AccountDefaultSettingModel> settings)
    {
        Log.Info($"Requested to process account default settings.");
        var sw = new Stopwatch(); sw.Start();
        var layouts = Utility.Licenses.GetLayoutItems();
        var templates = Utility.Templates.GetAchSummaryTemplates();
        var modes = GetNestedLayoutModes();
        var favs = Db.Set<REFFavorite>().Where(f => f.Category == "Achievements").ToList();
        foreach (var item in settings)
        {
            ProcessSetting(item, layouts, templates, modes, favs);
        }
        var result = settings.OrderBy(x => x.Order).ToList();
        sw.Stop();
        Log.TraceApi(GetType().Name, Utils.GetMethodName(), sw.Elapsed);
        return result;
    }
#endif
}
