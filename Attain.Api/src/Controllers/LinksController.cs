/*
 * Maintains links between core items through Core.Links over authenticated version 7 routes under
 * api/v7/Links. Create, delete and update post a whole CoreItemLinkModel and return the model the
 * service gives back, while the GET actions rebuild their inputs from query values. Reads cover a
 * single link, linking data, link types and a relation-loop check.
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
public class LinksController(ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies) : AttainController(coreServices, coreDependencies)
{
    [HttpPost("create")]
    [LogException("to create a link")]
    public async Task<CoreItemLinkModel> Create(CoreItemLinkModel coreItemLink)
    {
        return await Core.Links.CreateAsync(coreItemLink);
    }

    [HttpPost("delete")]
    [LogException("to delete a link")]
    public async Task<CoreItemLinkModel> Delete(CoreItemLinkModel coreItemLink)
    {
        return await Core.Links.DeleteAsync(coreItemLink);
    }

    [HttpPost("update")]
    [LogException("to update a link")]
    public async Task<CoreItemLinkModel> Update(CoreItemLinkModel coreItemLink)
    {
        return await Core.Links.UpdateAsync(coreItemLink);
    }

    [HttpGet("get")]
    [LogException("get a link")]
    public async Task<CoreItemLinkModel> Get(int childId, int parentId, string parentType)
    {
        // Only ChildId, ParentId and ParentType are filled, so the model serves as a lookup key
        // and its other properties keep their defaults.
        var coreItemLink = new CoreItemLinkModel { ChildId = childId, ParentId = parentId, ParentType = parentType };
        return await Core.Links.GetAsync(coreItemLink);
    }

    [HttpGet("linkingdata")]
    [LogException("get linking data")]
    public async Task<CoreItemLinkModel> LinkingData(int parentId, string parentType, int childId, string childType)
    {
        // Values go to the service in parent-then-child order, unlike the child-first parameter
        // order of Get.
        return await Core.Links.GetAchievementLinkingDataAsync(parentId, parentType, childId, childType);
    }

    [HttpGet("types")]
    [LogException("get the list of link types")]
    public async Task<ICollection<LinkTypeModel>> LinkTypes(int item1TypeId, int item2TypeId = 0, bool includeDisabled = false)
    {
        // When omitted from the query, item2TypeId is 0 and includeDisabled is false.
        return await Core.Links.GetLinkTypes(item1TypeId, item2TypeId, includeDisabled);
    }

    [HttpGet("achrelationloopexists")]
    [LogException("check relation loop")]
    public async Task<bool> AchRelationLoopExists(int parentId, int childId, string type)
    {
        // The type argument is fixed to AchItemLinkedModel, so the check always runs over that
        // link model whatever type string arrives.
        return await Core.Links.RelationLoopExistsAsync<AchItemLinkedModel>(parentId, childId, type);
    }
}
