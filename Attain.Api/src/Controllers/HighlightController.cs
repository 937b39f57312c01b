/*
 * Exposes authorized version 7 GET endpoints over Core.Highlights: the full list of highlights,
 * the unseen ones, those for one version, and the versions available. Done and RemindMeLater are
 * logged as marking highlights read and scheduling a later reminder, and each returns the
 * service's string.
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
	public class HighlightController(ExportFactory<ICoreServices> coreServices,
		CoreDependencies coreDependencies)
			: AttainController(coreServices, coreDependencies)
    {

		[HttpGet("List")]
		[LogException("list the Highlights.")]
		public async Task<string[]> List()
			=> await Core.Highlights.GetListAsync();


		[HttpGet("Unseen")]
		[LogException("list the unseen Highlights.")]
		public async Task<string[]> Unseen()
			=> await Core.Highlights.GetListUnseenAsync();


		/// <summary>
		/// version is an optional query value; when it is absent, null is passed to
		/// GetListForAsync.
		/// </summary>
		[HttpGet("For")]
		[LogException("list the Highlights for version '{version}'.")]
		public async Task<string[]> For([FromQuery] string? version)
			=> await Core.Highlights.GetListForAsync(version);


		[HttpGet("Versions")]
		[LogException("list the Highlights versions.")]
		public async Task<string[]> Versions()
			=> await Core.Highlights.GetVersionsAsync();


		[HttpGet("Done")]
		[LogException("mark the Highlights as read.")]
		public async Task<string> Done()
			=> await Core.Highlights.DoneAsync();


		[HttpGet("RemindMeLater")]
		[LogException("schedule the Highlights for reminding later.")]
		public async Task<string> RemindMeLater()
			=> await Core.Highlights.RemindMeLaterAsync();

	}

}
