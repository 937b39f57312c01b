/*
 * Declares the admin contract for background jobs: listing them, changing a schedule or active
 * flag, and starting one at once.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract.Models.Admin;
using Attain.Core.Contract;

namespace Attain.Core.Admin
{
    public interface IJobsAdminService : IAdminService, IServiceWithCache
    {
        Task<IList<JobModel>> GetJobsAsync(CancellationToken cancellationToken);

        Task<JobModel> UpdateScheduleAsync(int id, JobScheduleUpdateModel model, CancellationToken cancellationToken);

        Task<JobModel> SetActiveAsync(int id, bool active, CancellationToken cancellationToken);

        /// <summary>
        /// Returns a run result model rather than the job model that the update calls return.
        /// </summary>
        Task<JobRunResultModel> RunNowAsync(int id, CancellationToken cancellationToken);
    }
}
