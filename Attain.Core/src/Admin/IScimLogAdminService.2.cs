/*
 * Declares one read-only, cancellable query over the SCIM provisioning log: a pageable request
 * wrapping a log filter goes in, and one page of log items comes back.
 */
using Attain.Contract.Models;
using Attain.Contract.Models.Logging;
using Attain.Core.Contract;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Core.Admin;

/// <summary>
/// Filterable, paginated, read-only inspection of the SCIM provisioning log.
/// </summary>
public interface IScimLogAdminService : IAdminService, IServiceWithCache
{
    Task<PageableListModel<ScimLogItemModel>> GetScimLogAsync(PageableRequestModel<ScimLogFilterModel> request, CancellationToken cancellationToken);
}
