/*
 * Admin endpoints for reading logs. Each action hands its request and the request's cancellation
 * token to the admin log service and returns that result unchanged. Routes carry the API version
 * in the path, so the first list is at api/a7/logs/list.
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
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Api.Controllers.Admin;

[Authorize]
[ApiController]
[Route("api/a{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class LogsController : AttainAdminController
{
  public LogsController(ExportFactory<IAdminServices> adminServices,
    ExportFactory<ICoreServices> coreServices,
    CoreDependencies coreDependencies) : base(adminServices, coreServices, coreDependencies) { }

  [HttpPost("list")]
  [LogException("get logs list")]
  public async Task<PageableListModel<LogItemModel>> List(PageableRequestModel<LogFilterModel> request, CancellationToken cancellationToken)
  {
    return await Admin.Logs.GetLogsAsync(request, cancellationToken);
  }

  /// <summary>
  /// Takes the same paging and filter body as List, but is answered by the web-log query.
  /// </summary>
  [HttpPost("web/list")]
  [LogException("get web logs list")]
  public async Task<PageableListModel<LogItemModel>> WebList(PageableRequestModel<LogFilterModel> request, CancellationToken cancellationToken)
  {
    return await Admin.Logs.GetWebLogsAsync(request, cancellationToken);
  }

  /// <summary>
  /// The guid route constraint stops a non-guid id from matching this route, so such a request
  /// never reaches the service.
  /// </summary>
  [HttpGet("correlated/{correlationId:guid}")]
  [LogException("get entries correlated to {correlationId}")]
  public async Task<CorrelatedEntriesModel> Correlated(Guid correlationId, CancellationToken cancellationToken)
  {
    return await Admin.Logs.GetCorrelatedAsync(correlationId, cancellationToken);
  }
}
