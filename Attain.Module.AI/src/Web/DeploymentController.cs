/*
 * Authorized HTTP API, version 7, for AI deployment records, where every action forwards its
 * arguments and the cancellation token to IDeploymentService and returns the result as is. Paths
 * look like api/ai/v7/Deployment/get/5, because the controller token drops the Controller suffix.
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
public class DeploymentController : AttainModuleController
{
	private readonly IDeploymentService _deploymentService;

	public DeploymentController(IDeploymentService deploymentService, CoreModuleDependencies coreDependencies) : base(coreDependencies)
	{
		_deploymentService = deploymentService;
	}

	[HttpGet("list")]
	[LogException("get AI deployments")]
	public async Task<List<DeploymentModel>> List(CancellationToken cancellationToken)
	{
		return await _deploymentService.GetAllAsync(cancellationToken);
	}

	/// <summary>
	/// The id binds from the route segment, and a null DeploymentModel is sent back as an empty 204
	/// response by default.
	/// </summary>
	[HttpGet("get/{id}")]
	[LogException("get AI deployment by ID")]
	public async Task<DeploymentModel?> Get(int id, CancellationToken cancellationToken)
	{
		return await _deploymentService.GetByIdAsync(id, cancellationToken);
	}

	/// <summary>
	/// Create and update read the DeploymentModel from the JSON body; with ApiController in place,
	/// an invalid model is rejected with 400 before the action runs.
	/// </summary>
	[HttpPost("create")]
	[LogException("create AI deployment")]
	public async Task<DeploymentModel> Create([FromBody] DeploymentModel model, CancellationToken cancellationToken)
	{
		return await _deploymentService.CreateAsync(model, cancellationToken);
	}

	[HttpPost("update/{id}")]
	[LogException("update AI deployment")]
	public async Task<DeploymentModel?> Update(int id, [FromBody] DeploymentModel model, CancellationToken cancellationToken)
	{
		return await _deploymentService.UpdateAsync(id, model, cancellationToken);
	}

	/// <summary>
	/// Accepts a delete as either POST or DELETE on one path.
	/// </summary>
	[HttpPost("delete/{id}")]
	[HttpDelete("delete/{id}")]
	[LogException("delete AI deployment")]
	public async Task<bool> Delete(int id, CancellationToken cancellationToken)
	{
		return await _deploymentService.DeleteAsync(id, cancellationToken);
	}
}
