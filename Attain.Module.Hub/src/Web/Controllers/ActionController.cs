using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Module.Hub.Core.Services;
using Attain.Contract.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Attain.Module.Hub.Web.Controllers;

/// <summary>
/// Hub Actions
/// </summary>
[Authorize]
[ApiController]
[Route("api/hub/v{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class ActionController : AttainModuleController
{
    private readonly IHubObjectService _hubObjectService;

    /// <summary>
    /// Initializes a new instance of the <see cref="ActionController" /> class.
    /// </summary>
    /// <param name="hubObjectService">The hub object service.</param>
    /// <param name="coreDependencies">The core dependencies.</param>
    public ActionController(
        IHubObjectService hubObjectService,
        CoreModuleDependencies coreDependencies) : base(coreDependencies)
    {
        _hubObjectService = hubObjectService;
    }

    /// <summary>
    /// Gets list of available actions with the specified rule identifier.
    /// </summary>
    /// <param name="id">The rule identifier.</param>
    /// <returns>Actions.</returns>
    [HttpGet("template/{id}")]
    [LogException("get template for id #'{id}'")]
    public async Task<HubObjectActionDictionaryModel> Template(int id)
    {
        return await _hubObjectService.GetObjectActionsAvailableAsync(id);
    }

    /// <summary>
    /// Links the specified action identifier.
    /// </summary>
    /// <param name="id">The action identifier.</param>
    /// <param name="itemId">The item identifier</param>
    /// <returns>Action.</returns>
    [HttpGet("link/{id}")]
    [LogException("link action id #'{id}' with hub object id #'{itemId}'")]
    public async Task<HubObjectActionModel?> Link(int id, int itemId)
    {
        return await _hubObjectService.LinkObjectToActionAsync(id, itemId);
    }

    /// <summary>
    /// Unlinks the specified action identifier.
    /// </summary>
    /// <param name="id">The action identifier.</param>
    /// <param name="itemId">The item identifier</param>
    /// <returns>True if unlinked.</returns>
    [HttpGet("unlink/{id}")]
    [LogException("unlink action id #'{id}' with hub object id #'{itemId}'")]
    public async Task<Boolean> Unlink(int id, int itemId)
    {
        return await _hubObjectService.UnlinkObjectFromActionAsync(id, itemId);
    }
}
