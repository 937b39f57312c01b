/*
 * Authorized HTTP API, version 7, for AchQuality assessments. GET reads one through GetAsync, POST
 * advise asks AdviseAsync for one, and POST apply hands a model to ApplyAsync.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Contract.Enums;
using Attain.Module.AI.Core.Services;
using Attain.Module.AI.Contract.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Threading;
using System.Threading.Tasks;

namespace Attain.Module.AI.Web;

[Authorize]
[ApiController]
[Route("api/ai/v{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class RatingController : AttainModuleController
{
	private readonly IQualityAdvisorService _qualityAdvisorService;

	public RatingController(IQualityAdvisorService qualityAdvisorService, CoreModuleDependencies coreDependencies) : base(coreDependencies)
	{
		_qualityAdvisorService = qualityAdvisorService;
	}

	/// <summary>
	/// The factor is not in the route, so it binds from the query string, as in
	/// api/ai/v7/Rating/get/12?factor= followed by the enum value; ASP.NET Core accepts either the
	/// member name or its number.
	/// </summary>
	[HttpGet("get/{id}")]
	[LogException("get quality assessment")]
	public async Task<AchQualityModel?> Get(
		int id,
		AchievementQualityFactor factor,
		CancellationToken cancellationToken)
	{
		return await _qualityAdvisorService.GetAsync(id, factor, cancellationToken);
	}

	[HttpPost("advise/{id}")]
	[LogException("run quality assessment")]
	public async Task<AchQualityModel?> Advise(
		int id,
		AchievementQualityFactor factor,
		CancellationToken cancellationToken)
	{
		return await _qualityAdvisorService.AdviseAsync(id, factor, cancellationToken);
	}

	/// <summary>
	/// Takes the whole AchQualityModel from the body, so neither an id nor a factor comes from the
	/// path.
	/// </summary>
	[HttpPost("apply")]
	[LogException("apply quality recommendation")]
	public async Task<bool> Apply([FromBody] AchQualityModel achQuality, CancellationToken cancellationToken)
	{
		return await _qualityAdvisorService.ApplyAsync(achQuality, cancellationToken);
	}
}
