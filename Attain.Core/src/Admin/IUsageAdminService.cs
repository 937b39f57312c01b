/*
 * Contract for reading usage entries page by page: both queries take a PageableRequestModel of
 * UsageFilterModel and return a PageableListModel of UsageItemModel, the same shape as the log
 * queries.
 */
using Attain.Contract.Models;
using Attain.Contract.Models.Logging;
using Attain.Core.Contract;
using System.Threading.Tasks;

namespace Attain.Core.Admin
{
    public interface IUsageAdminService : IAdminService, IServiceWithCache
    {
        Task<PageableListModel<UsageItemModel>> GetUsageAsync(
                        PageableRequestModel<UsageFilterModel> request,
                        System.Threading.CancellationToken cancellationToken);
        Task<PageableListModel<UsageItemModel>> GetWebUsageAsync(
                PageableRequestModel<UsageFilterModel> request,
                System.Threading.CancellationToken cancellationToken);
    }
}
