/*
 * Reads organizations through Core.Organizations over authenticated version 7 routes under
 * api/v7/OrgItem, either one by id or a list of UnitItemModel entries.
 */
using Asp.Versioning;
using System.Collections.Generic;
using System.Threading.Tasks;
using Attain.Api.Configuration;
using Attain.Contract.Models;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Controllers;

[Authorize]
[ApiController]
[Route("api/v{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class OrgItemController(ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies) : AttainController(coreServices, coreDependencies)
{
    [HttpGet("get/{id}")]
    [LogException("get organization")]
    public async Task<OrgModel> GetOrganization(int id)
    {
        return await Core.Organizations.GetAsync(id);
    }

    [HttpGet("list")]
    [LogException("get organizations")]
    public async Task<IReadOnlyList<UnitItemModel>> GetOrganizations(bool includeInactive=false)
    {
        // Without the includeInactive query value the service is called with false.
        return await Core.Organizations.GetListAsync(includeInactive);
    }
}
