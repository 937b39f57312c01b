/*
 * Lets administrators list, create or update departments and assign individuals to them, all
 * through Admin.Departments. Membership is handled as lists of individual ids. One call reads a
 * department's ids and another saves the full list, and saving returns the updated department.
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
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Controllers.Admin;

/// <summary>Admin endpoints for departments and their members.</summary>
[Authorize]
[ApiController]
[Route("api/a{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class DepartmentController(ExportFactory<IAdminServices> adminServices, ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies) : AttainAdminController(adminServices, coreServices, coreDependencies) {

    /// <summary>
    /// Inactive departments are left out unless includeInactive=true is passed in the query.
    /// </summary>
    [HttpGet("list")]
    [LogException("list departments")]
    public async Task<IList<DepartmentModel>> List(bool includeInactive = false, CancellationToken cancellationToken = default) {
        return await Admin.Departments.GetDepartmentsAsync(includeInactive, cancellationToken);
    }

    /// <summary>
    /// The model comes from the body, and the service returns the department as saved.
    /// </summary>
    [HttpPost("upsert")]
    [LogException("upsert department #{model.Id}")]
    public async Task<DepartmentModel> Upsert([FromBody] DepartmentUpsertModel model, CancellationToken cancellationToken = default) {
        return await Admin.Departments.UpsertDepartmentAsync(model, cancellationToken);
    }

    /// <summary>
    /// Lists the people who can be assigned, independent of any department.
    /// </summary>
    [HttpGet("individuals")]
    [LogException("list individuals for department assignment")]
    public async Task<IList<DepartmentIndividualModel>> Individuals(CancellationToken cancellationToken = default) {
        return await Admin.Departments.GetIndividualsAsync(cancellationToken);
    }

    /// <summary>
    /// Returns only the integer ids of the members. Any names come from the individuals list.
    /// </summary>
    [HttpGet("{id}/members")]
    [LogException("get members of department #{id}")]
    public async Task<IList<int>> Members(int id, CancellationToken cancellationToken = default) {
        return await Admin.Departments.GetMembersAsync(id, cancellationToken);
    }

    /// <summary>
    /// The department id comes from the route and the member list comes from the body.
    /// </summary>
    [HttpPost("{id}/members")]
    [LogException("save members of department #{id}")]
    public async Task<DepartmentModel> SaveMembers(int id, [FromBody] DepartmentMembersModel model, CancellationToken cancellationToken = default) {
        // A missing body or a null IndIds becomes an empty list, so SaveMembersAsync never
        // receives null. Posting {} sends an empty member list.
        return await Admin.Departments.SaveMembersAsync(id, model?.IndIds ?? new List<int>(), cancellationToken);
    }
}
