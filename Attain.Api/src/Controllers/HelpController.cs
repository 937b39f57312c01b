/*
 * Answers authorized version 7 help requests through Core.Help, by key, by content id and by
 * resource id; the result for a key is declared nullable.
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

namespace Attain.Api.Controllers
{

    [Authorize]
    [ApiController]
    [Route("api/v{version:apiVersion}/[controller]")]
    [ApiVersion("7")]
	public class HelpController(ExportFactory<ICoreServices> coreServices,
		CoreDependencies coreDependencies)
			: AttainController(coreServices, coreDependencies)
    {

		[HttpGet("get")]
		[LogException("get help for key '{key}'")]
		public async Task<HelpModel?> GetHelp(string key)
			=> await Core.Help.GetAsync(key);

		[HttpGet("content")]
		[LogException("get help content #{id}")]
		public async Task<HelpContentModel> GetContent(int id)
		{
			// A client counts as mobile when its User-Agent contains "attain/" in any case, as in
			// "Attain/3.2". A missing header gives an empty string and therefore false.
			var mobile = Request.Headers.UserAgent.ToString()
				.Contains("attain/", StringComparison.CurrentCultureIgnoreCase);
			return await Core.Help.GetContentAsync(id, mobile);
		}


		[HttpGet("resource")]
		[LogException("get help resource #{id}")]
		public async Task<HelpResourceModel> GetResource(int id)
			=> await Core.Help.GetResourceAsync(id);

	}

}
