/*
 * Declares the admin contract for operational alerts: reading gate status and recent log entries,
 * firing test alerts, and clearing gate state by key.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract.Models.Logging;
using Attain.Core.Contract;

namespace Attain.Core.Admin
{
    public interface IAlertsAdminService : IAdminService, IServiceWithCache
    {
        Task<AlertsStatusModel> GetStatusAsync(CancellationToken cancellationToken);

        Task<IList<AlertLogEntryModel>> GetRecentAsync(int take, CancellationToken cancellationToken);

        /// <summary>
        /// The test calls are synchronous and return a result model, unlike the task-returning
        /// reads above.
        /// </summary>
        AlertTestResultModel TestPerformance(bool bypassThrottle);

        AlertTestResultModel TestError(bool bypassThrottle);

        void Reset(string key);
    }
}
