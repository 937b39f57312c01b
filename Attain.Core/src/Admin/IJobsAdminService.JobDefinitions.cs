/*
 * Contract for managing three kinds of background job definition: recurring, fire-and-forget and
 * batch. Each kind has list, get, save, delete and manual trigger calls, keyed by a string id,
 * plus two calls that act on Hangfire jobs by their Hangfire id. Every call takes an optional
 * cancellation token.
 */
#nullable disable
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract.Models;
using Attain.Contract.Models.Alerts;
using Attain.Contract.Models.Jobs;
using Attain.Core.Contract;

namespace Attain.Core.Admin
{
    public interface IJobsAdminService : IAdminService
    {
        // Definitions
        Task<List<RecurringJobDto>> GetRecurringDefsAsync(CancellationToken ct = default);
        Task<RecurringJobDto> GetRecurringDefAsync(string id, CancellationToken ct = default);
        Task<RecurringJobDto> SaveRecurringDefAsync(RecurringJobDto dto, CancellationToken ct = default);
        Task<bool> DeleteRecurringDefAsync(string id, CancellationToken ct = default);
        Task<ManualTriggerResult> TriggerRecurringDefAsync(string id, CancellationToken ct = default);
        /// <summary>
        /// Takes no id, unlike the calls around it, so it is not tied to a single definition.
        /// </summary>
        Task<bool> RegisterRecurringJobsAsync(CancellationToken ct = default);
        Task<List<FireForgetJobDto>> GetFireForgetDefsAsync(CancellationToken ct = default);
        Task<FireForgetJobDto> GetFireForgetDefAsync(string id, CancellationToken ct = default);
        /// <summary>
        /// The three saves return different types: the recurring save returns a RecurringJobDto,
        /// this one a SchedulerJobModel and the batch save a string, so their callers must handle
        /// each result on its own.
        /// </summary>
        Task<SchedulerJobModel> SaveFireForgetDefAsync(FireForgetJobDto dto, CancellationToken ct = default);
        Task<bool> DeleteFireForgetDefAsync(string id, CancellationToken ct = default);
        Task<ManualTriggerResult> TriggerFireForgetDefAsync(string id, CancellationToken ct = default);

        Task<List<BatchJobDto>> GetBatchDefsAsync(CancellationToken ct = default);
        Task<BatchJobDto> GetBatchDefAsync(string id, CancellationToken ct = default);
        Task<string> SaveBatchDefAsync(BatchJobDto dto, CancellationToken ct = default);
        Task<bool> DeleteBatchDefAsync(string id, CancellationToken ct = default);
        Task<ManualTriggerResult> TriggerBatchDefAsync(string id, CancellationToken ct = default);

        // Hangfire operations
        Task CancelRunningAsync(string hangfireId, CancellationToken ct = default);
        /// <summary>
        /// Both Hangfire calls take a hangfireId rather than a definition id and return no value.
        /// </summary>
        Task DeleteScheduledAsync(string hangfireId, CancellationToken ct = default);
    }
}
