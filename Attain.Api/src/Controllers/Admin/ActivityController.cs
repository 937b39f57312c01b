/*
 * Serves the admin activity-monitoring data: a summary over a filter, and a drill-down by person
 * and day. Both actions are delegated straight to Admin.Activity. The route template puts the
 * letter a where other controllers use v, so the summary is reached at api/a7/activity/summary.
 */
using System.Diagnostics;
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

/// <summary>The Activity Monitoring report.</summary>
[Authorize]
[ApiController]
[Route("api/a{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class ActivityController(ExportFactory<IAdminServices> adminServices, ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies) : AttainAdminController(adminServices, coreServices, coreDependencies) {

    /// <summary>
    /// The filter travels in the POST body. ASP.NET Core binds the CancellationToken to the
    /// request's abort token, so a client that disconnects can cancel the query.
    /// </summary>
    [HttpPost("summary")]
    [LogException("get activity summary")]
    public async Task<ActivityLogModel> Summary(ActivityFilterModel filter, CancellationToken cancellationToken) {
        return await Admin.Activity.GetActivityAsync(filter, cancellationToken);
    }

    /// <summary>Per-user / per-day activity detail.</summary>
    [HttpPost("person-day")]
    [LogException("get activity person-day")]
    public async Task<ActivityPersonDayDetailModel> PersonDay(ActivityPersonDayRequestModel request, CancellationToken cancellationToken) {
        // The request model and the token are passed through as they are, with no validation in
        // the controller.
        return await Admin.Activity.GetPersonDayAsync(request, cancellationToken);
    }
}
