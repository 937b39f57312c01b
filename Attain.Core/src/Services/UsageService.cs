using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;

namespace Attain.Core.Services;

[ServiceFilter]
[ServiceExport(typeof(IUsageService), typeof(ICoreService), DependencyScope.Scoped)]
public class UsageService(CoreDependencies coreDependencies)
    : CoreService(coreDependencies), IUsageService
{
    [LogBefore("accept a frontend log entry at level {model.Level}")]
    public async Task SaveLogAsync(WebLogModel model)
    {
        await Utility.Usage.SaveLogAsync(model);
    }

    [LogBefore("accept a frontend usage trace for {model.Component}.{model.Method}")]
    public async Task SaveUsageAsync(WebUsageModel model)
    {
        await Utility.Usage.SaveUsageAsync(model);
    }

    [NoTrace]
    public async Task SaveBatchAsync(WebTelemetryBatchModel batch)
    {
        // The same BatchId can arrive more than once when the frontend re-sends a batch;
        // collapse those repeats within the time window.
        if (!string.IsNullOrWhiteSpace(batch?.BatchId) && WasSeen("usage-batch-" + batch.BatchId))
        {
            return;
        }

        await Utility.Usage.SaveBatchAsync(batch);
    }

    private static readonly TimeSpan BatchIdWindow = TimeSpan.FromMinutes(30);

    /// <summary>
    /// True when an identical key was seen inside the window, i.e. this entry is a retry.
    /// </summary>
    private bool WasSeen(string key)
    {
        var fresh = false;
        Cache.Get<bool>(key, () => { fresh = true; return true; }, BatchIdWindow);
        return !fresh;
    }
}
