/*
 * Serves individual records over authenticated version 7 HTTP routes under api/v7/IndItem, with
 * every action delegating to one Core.Individuals method reached through the base controller's
 * Core property. Route segments, query values and bodies flow straight into that call, and its
 * result becomes the response body. Only create and update shape the data on the way through, and
 * the controller holds no state of its own.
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
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Api.Controllers;

[Authorize]
[ApiController]
[Route("api/v{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class IndItemController(ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies) : AttainController(coreServices, coreDependencies)
{
    [HttpGet("default")]
    [LogException("get default individual")]
    public async Task<IndModel> GetDefault()
    {
        // The true flag goes to GetDefaultAsync unchanged; what it selects is decided there.
        return await Core.Individuals.GetDefaultAsync(true);
    }

    [HttpGet("get/{id}")]
    [LogException("get individual")]
    public async Task<IndModel> GetIndividual(int id)
    {
        return await Core.Individuals.GetAsync(id);
    }

    [HttpPost("create")]
    [LogException("create a new individual")]
    public async Task<IndModel> CreateIndividual(IndModel model)
    {
        // The active flag comes from the posted Status: a body without Status, or with Active
        // null, creates with indActive true. The as cast yields null instead of throwing when
        // CreateAsync returns something that is not an IndModel.
        return await Core.Individuals.CreateAsync(model, indActive: model.Status?.Active ?? true) as IndModel;
    }

    [HttpPost("update")]
    [LogException("update an existing individual")]
    public async Task<IndModel> UpdateIndividual(IndModel model)
    {
        var update = await Core.Individuals.UpdateAsync(model);
        // Only Item is returned, so anything else the update result carries is dropped from the
        // response.
        return update.Item;
    }

    [HttpGet("account/{indId}/active/{active}")]
    [LogException("activate or deactivate account")]
    public async Task<IndModel> SetAccountActive(int indId, bool active)
    {
        // A GET changes state here; for example account/12/active/false binds indId 12 and active
        // false.
        return await Core.Individuals.SetAccountActiveAsync(indId, active);
    }

    [HttpGet("list/active")]
    [LogException("get all active individuals")]
    public async Task<ICollection<IndWithInfoModel>> GetAllActiveIndividuals(int skip = 0, int take = 50, string keyword = null)
    {
        // skip and take come from the query and default to the first 50 rows; keyword stays null
        // when absent.
        return await Core.Individuals.GetActiveIndividualsPagedAsync(skip, take, keyword);
    }

    [HttpGet("list/activeaccounts")]
    [LogException("get all active accounts plus active individuals with inactive accounts")]
    public async Task<ICollection<IndWithInfoModel>> GetAllActiveAccountsAndIndividuals(int skip = 0, int take = 50, string keyword = null)
    {
        return await Core.Individuals.GetAllActiveAccountsAndIndividualsAsync(skip, take, keyword);
    }

    [HttpGet("print")]
    [LogException("get print data of the individual #id")]
    public async Task<IndPrintModel> GetPrintData(int id)
    {
        return await Core.Individuals.GetPrintDataAsync(id);
    }

    [HttpGet("nestedmodes")]
    [LogException("get nested layout modes")]
    public ICollection<ModeModel> GetNestedLayoutModes()
    {
        return Core.Individuals.GetNestedLayoutModes();
    }
}
