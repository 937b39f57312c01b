/*
 * Admin endpoint that returns site information from the admin site-info service. The request's
 * cancellation token is passed through to the service.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Contract.Models;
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
public class SiteSettingsController : AttainAdminController
{
  public SiteSettingsController(ExportFactory<IAdminServices> adminServices,
    ExportFactory<ICoreServices> coreServices,
    CoreDependencies coreDependencies) : base(adminServices, coreServices, coreDependencies) { }

  /// <summary>
  /// Unlike the list endpoints, this takes no body and answers GET at api/a7/sitesettings/info.
  /// </summary>
  [HttpGet("info")]
  [LogException("get site info")]
  public async Task<SiteInfoModel> Info(CancellationToken cancellationToken)
  {
    return await Admin.SiteInfo.GetSiteInfoAsync(cancellationToken);
  }
}
