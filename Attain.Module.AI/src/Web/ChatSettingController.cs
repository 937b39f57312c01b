/*
 * Authorized HTTP API, version 7, over chat settings that passes each request straight to
 * IChatSettingService along with the request's cancellation token. Routes take the form
 * api/ai/v7/ChatSetting/list, get/{id}, create, update/{id} and delete/{id}, and create and update
 * read the model from the JSON body.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Module.AI.Core.Services;
using Attain.Module.AI.Contract.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Module.AI.Web;

[Authorize]
[ApiController]
[Route("api/ai/v{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class ChatSettingController : AttainModuleController
{
	private readonly IChatSettingService _chatSettingService;

	public ChatSettingController(IChatSettingService chatSettingService, CoreModuleDependencies coreDependencies) : base(coreDependencies)
	{
		_chatSettingService = chatSettingService;
	}

	[HttpGet("list")]
	[LogException("get chat settings")]
	public async Task<List<ChatSettingModel>> List(CancellationToken cancellationToken)
	{
		return await _chatSettingService.GetAllAsync(cancellationToken);
	}

	/// <summary>
	/// ASP.NET Core's default formatters write a null result from the service as 204 No Content
	/// rather than 404.
	/// </summary>
	[HttpGet("get/{id}")]
	[LogException("get chat setting by ID")]
	public async Task<ChatSettingModel?> Get(int id, CancellationToken cancellationToken)
	{
		return await _chatSettingService.GetByIdAsync(id, cancellationToken);
	}

	[HttpPost("create")]
	[LogException("create chat setting")]
	public async Task<ChatSettingModel> Create([FromBody] ChatSettingModel model, CancellationToken cancellationToken)
	{
		return await _chatSettingService.CreateAsync(model, cancellationToken);
	}

	/// <summary>
	/// Uses POST rather than PUT; the id from the route and the model from the body are handed to
	/// the service unchanged.
	/// </summary>
	[HttpPost("update/{id}")]
	[LogException("update chat setting")]
	public async Task<ChatSettingModel?> Update(int id, [FromBody] ChatSettingModel model, CancellationToken cancellationToken)
	{
		return await _chatSettingService.UpdateAsync(id, model, cancellationToken);
	}

	/// <summary>
	/// POST and DELETE both map to this one action, so either verb reaches DeleteAsync and returns
	/// its boolean.
	/// </summary>
	[HttpPost("delete/{id}")]
	[HttpDelete("delete/{id}")]
	[LogException("delete chat setting")]
	public async Task<bool> Delete(int id, CancellationToken cancellationToken)
	{
		return await _chatSettingService.DeleteAsync(id, cancellationToken);
	}
}
