/*
 * Declares the alert admin contract on top of the admin and cache service contracts. It has async,
 * cancellable reads for status and recent entries, synchronous test triggers and a keyed reset.
 */
using Attain.Contract.Models.Logging;
using Attain.Core.Contract;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Core.Admin;

/// <summary>
/// Observes the alerting machinery: the gate's evaluation status and the
/// most-recent alert-log entries, with test alerts and a Reset.
/// </summary>
public interface IAlertsAdminService : IAdminService, IServiceWithCache
{
    Task<AlertsStatusModel> GetStatusAsync(CancellationToken cancellationToken);
    Task<System.Collections.Generic.IList<AlertLogEntryModel>> GetRecentAsync(int take, CancellationToken cancellationToken);
    /// <summary>
    /// Both test methods return their result model synchronously and take no cancellation token.
    /// </summary>
    AlertTestResultModel TestPerformance(bool bypassThrottle);
    AlertTestResultModel TestError(bool bypassThrottle);
    void Reset(string key);
}
