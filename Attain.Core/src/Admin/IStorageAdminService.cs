/*
 * Contract for seeding reference data. SeedAsync returns a plain Task, so progress is reported
 * only through the IProgressHandler, and completion or failure only through the task.
 */
using Attain.Contract;
using Attain.Core.Contract;
using System.Threading.Tasks;

namespace Attain.Core.Admin
{
    public interface IStorageAdminService : IAdminService, IServiceWithCache
    {
        /// <summary>
        /// Seeds the system with reference data
        /// </summary>
        /// <param name="progress">Progress reporter</param>
        /// <param name="cancellationToken">Cancellation token</param>
        Task SeedAsync(IProgressHandler progress, System.Threading.CancellationToken cancellationToken);
    }
}
