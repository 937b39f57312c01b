/*
 * Contract for reading activity data: GetActivityAsync answers an ActivityFilterModel, and
 * GetPersonDayAsync answers an ActivityPersonDayRequestModel; both calls can be cancelled.
 */
using Attain.Contract.Models;
using Attain.Contract.Models.Logging;
using Attain.Core.Contract;
using System.Threading.Tasks;
namespace Attain.Core.Admin
{
    public interface IActivityAdminService : IAdminService, IServiceWithCache
    {
        Task<ActivityLogModel> GetActivityAsync(ActivityFilterModel filter, System.Threading.CancellationToken cancellationToken);
        Task<ActivityPersonDayDetailModel> GetPersonDayAsync(ActivityPersonDayRequestModel request, System.Threading.CancellationToken cancellationToken);
    }
}
