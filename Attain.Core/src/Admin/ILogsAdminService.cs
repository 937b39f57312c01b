/*
 * Contract for reading stored logs: two paged queries take a PageableRequestModel wrapping a
 * LogFilterModel, and GetCorrelatedAsync collects the entries that share one correlation Guid.
 */
using System;
using System.Threading.Tasks;
using Attain.Contract.Models;
using Attain.Contract.Models.Logging;
using Attain.Core.Contract;

namespace Attain.Core.Admin
{
    public interface ILogsAdminService : IAdminService, IServiceWithCache
    {
        Task<PageableListModel<LogItemModel>> GetLogsAsync(
                        PageableRequestModel<LogFilterModel> request,
                        System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Uses the same request and result types as GetLogsAsync, so one filter model serves both
        /// queries.
        /// </summary>
        Task<PageableListModel<LogItemModel>> GetWebLogsAsync(
                        PageableRequestModel<LogFilterModel> request,
                        System.Threading.CancellationToken cancellationToken);

        Task<CorrelatedEntriesModel> GetCorrelatedAsync(
                                    Guid correlationId,
                                    System.Threading.CancellationToken cancellationToken);
    }
}
