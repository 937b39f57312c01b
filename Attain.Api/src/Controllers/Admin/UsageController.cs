/*
 * Admin endpoints for usage data. Two POST actions pass a pageable usage filter and the
 * cancellation token to the admin usage service: one for general usage, one at web/list for web
 * usage. Each returns one page of items.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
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

[Authorize]
[ApiController]
[Route("api/a{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class UsageController : AttainAdminController
{
  public UsageController(ExportFactory<IAdminServices> adminServices,
    ExportFactory<ICoreServices> coreServices,
    CoreDependencies coreDependencies) : base(adminServices, coreServices, coreDependencies) { }

  /// <summary>
  /// The body goes to the service unchanged, and the route resolves to api/a7/usage/list.
  /// </summary>
  [HttpPost("list")]
  [LogException("get usage list")]
  public async Task<PageableListModel<UsageItemModel>> List(PageableRequestModel<UsageFilterModel> request, CancellationToken cancellationToken)
  {
    return await Admin.Usage.GetUsageAsync(request, cancellationToken);
  }

  /// <summary>
  /// Takes the same body as List, but is answered by the web-usage query.
  /// </summary>
  [HttpPost("web/list")]
  [LogException("get web usage list")]
  public async Task<PageableListModel<UsageItemModel>> WebList(PageableRequestModel<UsageFilterModel> request, CancellationToken cancellationToken)
  {
    return await Admin.Usage.GetWebUsageAsync(request, cancellationToken);
  }
}
