/*
 * Lets administrators list system jobs, edit a job's schedule, switch a job on or off, and start
 * it at once, all through Admin.Jobs. Each action takes the job id from the route and returns what
 * the service returns. The request's cancellation token is passed along so that work can stop when
 * the client disconnects.
 */
using System.Collections.Generic;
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
using Attain.Contract.Models.Admin;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Controllers.Admin;

/// <summary>Schedule editor and Run-Now controls for system jobs.</summary>
[Authorize]
[ApiController]
[Route("api/a{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class JobsController(ExportFactory<IAdminServices> adminServices, ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies) : AttainAdminController(adminServices, coreServices, coreDependencies) {

    [HttpGet("list")]
    [LogException("list system jobs")]
    public async Task<IList<JobModel>> List(CancellationToken cancellationToken = default) {
        return await Admin.Jobs.GetJobsAsync(cancellationToken);
    }

    /// <summary>
    /// The new schedule comes from the body, and the job comes back as updated.
    /// </summary>
    [HttpPost("{id}/schedule")]
    [LogException("update the schedule of system job #{id}")]
    public async Task<JobModel> Schedule(int id, [FromBody] JobScheduleUpdateModel model, CancellationToken cancellationToken = default) {
        return await Admin.Jobs.UpdateScheduleAsync(id, model, cancellationToken);
    }

    /// <summary>
    /// active is read from the query, as in POST .../5/active?active=true. If it is omitted, it
    /// binds false.
    /// </summary>
    [HttpPost("{id}/active")]
    [LogException("set system job #{id} active={active}")]
    public async Task<JobModel> SetActive(int id, [FromQuery] bool active, CancellationToken cancellationToken = default) {
        return await Admin.Jobs.SetActiveAsync(id, active, cancellationToken);
    }

    /// <summary>
    /// The token only lets the wait be cancelled. What the run does is up to RunNowAsync.
    /// </summary>
    [HttpPost("{id}/run")]
    [LogException("run system job #{id} now")]
    public async Task<JobRunResultModel> Run(int id, CancellationToken cancellationToken = default) {
        return await Admin.Jobs.RunNowAsync(id, cancellationToken);
    }
}
