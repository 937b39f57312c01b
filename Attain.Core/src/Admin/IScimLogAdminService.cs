/*
 * Declares one paged, filtered query over SCIM log items, taking a pageable request that wraps a
 * filter model.
 */
using System.Threading;
using System.Threading.Tasks;
using Attain.Contract.Models;
using Attain.Contract.Models.Logging;
using Attain.Core.Contract;

namespace Attain.Core.Admin
{
    public interface IScimLogAdminService : IAdminService, IServiceWithCache
    {
        Task<PageableListModel<ScimLogItemModel>> GetScimLogAsync(PageableRequestModel<ScimLogFilterModel> request, CancellationToken cancellationToken);
    }
}
