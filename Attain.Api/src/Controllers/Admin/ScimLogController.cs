/*
 * Admin endpoint that returns one page of SCIM log entries. It passes the paging and filter
 * request, along with the cancellation token, to the admin SCIM log service and returns its result
 * unchanged.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Api.Configuration.Filters;
using Attain.Contract.Models;
using Attain.Contract.Models.Logging;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Api.Controllers.Admin;

/// <summary>
/// Unlike LogsController and UsageController, this class adds the RequiresAdministrator attribute
/// as well as Authorize, and it applies to every action.
/// </summary>
[Authorize]
[ApiController]
[RequiresAdministrator]
[Route("api/a{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class ScimLogController : AttainAdminController
{
  public ScimLogController(ExportFactory<IAdminServices> adminServices,
    ExportFactory<ICoreServices> coreServices,
    CoreDependencies coreDependencies) : base(adminServices, coreServices, coreDependencies) { }

  [HttpPost("list")]
  [LogException("get SCIM log list")]
  public async Task<PageableListModel<ScimLogItemModel>> List(PageableRequestModel<ScimLogFilterModel> request, CancellationToken cancellationToken)
  {
    return await Admin.ScimLog.GetScimLogAsync(request, cancellationToken);
  }
}
