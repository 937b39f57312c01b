/*
 * Each action calls Admin.Alerts and, except reset, wraps the service result in a 200 response.
 * The status call is asynchronous and can be cancelled, while the test and reset calls run
 * synchronously on the request thread.
 */
using System.Threading;
using System.Threading.Tasks;
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Api.Configuration.Filters;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Contract.Models.Logging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Controllers.Admin;

/// <summary>Admin endpoints for the performance and error alert
/// pipeline: gate status, test alerts and gate reset.</summary>
[Authorize]
[ApiController]
[Route("api/a{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class AlertsController(ExportFactory<IAdminServices> adminServices, ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies) : AttainAdminController(adminServices, coreServices, coreDependencies) {
    [HttpGet("status")]
    [LogException("get the alerts status")]
    public async Task<IActionResult> Status(CancellationToken cancellationToken) => Ok(await Admin.Alerts.GetStatusAsync(cancellationToken));

    /// <summary>
    /// bypassThrottle is read only from the query string. The test alert is sent with it set to
    /// false unless the caller adds ?bypassThrottle=true.
    /// </summary>
    [HttpPost("test/performance")]
    [LogException("send a test performance alert")]
    public IActionResult TestPerformance([FromQuery] bool bypassThrottle = false) => Ok(Admin.Alerts.TestPerformance(bypassThrottle));

    [HttpPost("test/error")]
    [LogException("send a test error alert")]
    public IActionResult TestError([FromQuery] bool bypassThrottle = false) => Ok(Admin.Alerts.TestError(bypassThrottle));

    /// <summary>
    /// When the query has no key, a null key is handed to Reset as it is, and Admin.Alerts decides
    /// what that means.
    /// </summary>
    [HttpPost("reset")]
    [LogException("reset the alert gate")]
    public IActionResult Reset([FromQuery] string key = null) {
        Admin.Alerts.Reset(key);
        // The answer is always true once Reset returns without throwing, whatever it did.
        return Ok(true);
    }
}
