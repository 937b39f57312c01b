/*
 * Returns home page sections through two authorized version 7 GET endpoints without parameters,
 * one for the latest sections and one for all sections, both read from Core.Home.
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
	public class HomeController(ExportFactory<ICoreServices> coreServices,
		CoreDependencies coreDependencies)
			: AttainController(coreServices, coreDependencies)
    {

		[HttpGet("latest")]
		[LogException("get home sections latest")]
		public async Task<ICollection<HomeSectionModel>> GetLatest()
			=> await Core.Home.GetSectionsLatestAsync();


		[HttpGet("sections")]
		[LogException("get home sections")]
		public async Task<ICollection<HomeSectionModel>> GetSections()
			=> await Core.Home.GetSectionsAsync();

	}

}
