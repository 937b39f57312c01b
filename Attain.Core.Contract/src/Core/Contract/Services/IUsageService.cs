/*
 * Declares the usage store, which saves single web log or usage records, or a whole telemetry
 * batch in one call.
 */
using Attain.Contract.Models;

namespace Attain.Core.Contract.Services;

public interface IUsageService : ICoreService, IServiceWithCache
{
	Task SaveLogAsync(WebLogModel model);

	Task SaveUsageAsync(WebUsageModel model);

	Task SaveBatchAsync(WebTelemetryBatchModel batch);
}
