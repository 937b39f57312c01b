using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Services;
using Attain.Core.Contract.Utility;
using Attain.Module.Hub.Core.Services;
using Attain.Contract.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Attain.Module.Hub.Web.Controllers;

/// <summary>
/// Hub Endpoints
/// </summary>
[Authorize]
[ApiController]
[Route("api/hub/v{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class ObjectController : AttainModuleController
{
    private readonly IHubObjectService _hubObjectService;
    private readonly IRuleService _ruleService;
    private readonly IEventUtilityService _eventUtilService;

    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectController" /> class.
    /// </summary>
    /// <param name="hubObjectService">The hub object service.</param>
    /// <param name="ruleService">The rule service.</param>
    /// <param name="eventUtilService">The event util service.</param>
    /// <param name="coreDependencies">The core dependencies.</param>
    public ObjectController(
        IHubObjectService hubObjectService,
        IRuleService ruleService,
        IEventUtilityService eventUtilService,
        CoreModuleDependencies coreDependencies) : base(coreDependencies)
    {
        _hubObjectService = hubObjectService;
        _ruleService = ruleService;
        _eventUtilService = eventUtilService;
    }

    /// <summary>
    /// Gets the specified identifier.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="sourceRef">The source HubSection Type Ref.</param>
    /// <param name="achId">The achievement whose hub sections hold the object.</param>
    /// <returns>HubObjectModel.</returns>
    [HttpGet("Get")]
    [LogException("get hub object #'{id}' with sourceRef '{sourceRef}'")]
    public async Task<HubObjectItemModel?> Get(int id, string sourceRef, int achId)
    {
        HubObjectItemModel? result = null;
        var hub = await _hubObjectService.GetSectionsWithDataAsync(achId);

        if (hub != null && hub.Count > 0)
        {
            var items = hub.FirstOrDefault(x => x.InternalRef.Equals(sourceRef))?.Items;
            if (items != null && items.Count > 0)
            {
                result = items.FirstOrDefault(i => i.Id == id);
            }
        }

        return result;
    }

    /// <summary>
    /// Defaults the specified source reference.
    /// </summary>
    /// <param name="sourceRef">The source reference.</param>
    /// <returns>HubObjectModel.</returns>
    [HttpGet("Default")]
    [LogException("default hub object for sourceRef '{sourceRef}'")]
    public async Task<HubObjectItemModel> Default(string sourceRef)
    {
        return await _hubObjectService.DefaultAsync(sourceRef);
    }

    /// <summary>
    /// Creates the specified model.
    /// </summary>
    /// <param name="model">The model.</param>
    /// <returns>HubObjectModel.</returns>
    [HttpPost("Create")]
    [LogException("create hub object")]
    public async Task<HubObjectItemModel> Create([FromBody] HubObjectItemModel model)
    {
        return await _hubObjectService.CreateAsync(model);
    }

    /// <summary>
    /// Updates the specified model.
    /// </summary>
    /// <param name="model">The model.</param>
    /// <returns>HubObjectModel.</returns>
    [HttpPost("Update")]
    [LogException("update hub object id #'{model.Id}'")]
    public async Task<HubObjectItemModel> Update([FromBody] HubObjectItemModel model)
    {
        return await _hubObjectService.UpdateAsync(model);
    }

    /// <summary>
    /// Synchronizes the specified identifier and sourceRef.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="sourceRef">The source.</param>
    /// <returns>UpdateModel.</returns>
    [HttpGet("sync/{id}")]
    [LogException("synchronize hub object id #'{id}' and sourceRef '{sourceRef}'")]
    public async Task<UpdateModel<HubObjectItemModel>> Synchronize(int id, string sourceRef)
    {
        return await _hubObjectService.SynchronizeAsync(id, sourceRef);
    }

    /// <summary>
    /// Synchronizes all of the hub objects that are linked to a system.
    /// </summary>
    /// <returns>List of UpdateModel.</returns>
    [HttpPost("SynchronizeAll")]
    [LogException("synchronize all hub objects")]
    public async Task<IEnumerable<UpdateModel<HubObjectItemModel>>> SynchronizeAll()
    {
        return await _hubObjectService.SynchronizeAsync();
    }

    /// <summary>
    /// Gets the history.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="sourceRef">The source.</param>
    /// <returns>History entries.</returns>
    [HttpGet("history/{id}")]
    [LogException("get history of hub object id #'{id}' and sourceRef '{sourceRef}'")]
    public async Task<ICollection<HubObjectHistoryModel>?> GetHistory(int id, string sourceRef)
    {
        return await _hubObjectService.GetHistoryAsync(id, sourceRef);
    }
}
