/*
 * Declares the background-job admin contract: list jobs, change a job's schedule or active flag,
 * or trigger a run. Jobs are addressed by integer ID, and both edits return the updated job model.
 */
using Attain.Contract.Models.Admin;
using Attain.Core.Contract;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Core.Admin;

/// <summary>
/// Manages the background jobs: the list, editing a job's schedule and active flag,
/// and running one on demand.
/// </summary>
public interface IJobsAdminService : IAdminService, IServiceWithCache
{
    Task<System.Collections.Generic.IList<JobModel>> GetJobsAsync(CancellationToken cancellationToken);
    Task<JobModel> UpdateScheduleAsync(int id, JobScheduleUpdateModel model, CancellationToken cancellationToken);
    Task<JobModel> SetActiveAsync(int id, bool active, CancellationToken cancellationToken);
    /// <summary>
    /// A manual run returns a run-result model, not a job model.
    /// </summary>
    Task<JobRunResultModel> RunNowAsync(int id, CancellationToken cancellationToken);
}
