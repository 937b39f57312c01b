/*
 * Declares async-only writes for web logs, usage records and telemetry batches, with no blocking
 * variants.
 */
namespace Attain.Core.Contract.Utility
{
    using Attain.Contract.Models;
    using System.Threading.Tasks;

    public interface IUsageUtilityService : IUtilityService, IServiceWithCache
    {
        Task SaveLogAsync(WebLogModel model);
        Task SaveUsageAsync(WebUsageModel model);
        Task SaveBatchAsync(WebTelemetryBatchModel batch);
    }
}
