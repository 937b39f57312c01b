/*
 * Provides one authorized version 7 endpoint that has Core.AchSummary send the achievement summary
 * for the individual in the route, passing along the optional sendTo query value, and answers "OK"
 * once the send completes.
 */
using Asp.Versioning;

using Attain.Api.Configuration;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Controllers
{

    [Authorize]
    [ApiController]
    [Route("api/v{version:apiVersion}/[controller]")]
    [ApiVersion("7")]
	public class EventController(ExportFactory<ICoreServices> coreServices,
		CoreDependencies coreDependencies)
			: AttainController(coreServices, coreDependencies)
    {
		[HttpPost("email/weekly/{indId}")]
		[LogException("process Weekly Email for individual #{id}")]
		public async Task<string> SendWeeklyEmail(int indId, string? sendTo = null)
		{
			await Core.AchSummary.SendAchSummaryAsync(indId, sendTo);
			return "OK";
		}
    }
}
