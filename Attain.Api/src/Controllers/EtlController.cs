/*
 * Loads user data for authorized version 7 clients: an uploaded file is Base64-decoded and run
 * through Core.Etl, and if users were added an event is recorded and rules are checked against it.
 * The controller also returns the latest ETL log entries and, for administrators, runs the
 * provider that the injected factory resolves under the name SCIM.
 */
using Asp.Versioning;

using Attain.Api.Configuration;
using Attain.Api.Configuration.Filters;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Contract.Providers.Provisioning;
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
	public class EtlController(ExportFactory<ICoreServices> coreServices,
		CoreDependencies coreDependencies,
		IUserProvisioningProviderFactory userProvisioningProviderFactory)
			: AttainController(coreServices, coreDependencies)
    {

		private readonly IUserProvisioningProviderFactory _userProvisioningProviderFactory = userProvisioningProviderFactory;

		[HttpPost("create")]
		[LogException("create ETL file")]
		public async Task<EtlFileModel> Create(EtlFileModel file)
		{
			var etl = new EtlFileModel();
			// Keeps only the text after the last comma, so a data URL "data:text/csv;base64,QUJD"
			// yields "QUJD" and plain Base64 passes unchanged; invalid Base64 makes
			// FromBase64String throw FormatException.
			var dataAsString = file.Data.Contains(',') ? file.Data.Split(',').Last() : file.Data;
			var bytes = Convert.FromBase64String(dataAsString);
			var userCount = await Core.Etl.PerformETLAsync(bytes, file.Link, ExtractSource.UI);
			// Only a positive count raises the event, and its id must exist before CheckEventAsync
			// can evaluate rules for it.
			if (userCount > 0)
			{
				var eventId = await Core.Events.UsersProvisionedAsync(userCount);
				await Core.Rules.CheckEventAsync(eventId, null);
			}
			return etl;
		}


		[HttpGet("latestlog")]
		[LogException("get latest Etl log")]
		public async Task<ICollection<EtlLogModel>> LatestLog()
			=> await Core.Etl.GetLatestLogAsync();
		

		[HttpGet("scim")]
		[RequiresAdministrator]
		[LogException("provision users via SCIM")]
		public async Task<IActionResult> Scim()
		{
			// A null from the factory becomes an InvalidOperationException rather than a null
			// dereference.
			var provider = _userProvisioningProviderFactory.Get("SCIM")
				?? throw new InvalidOperationException("The SCIM user provisioning provider is not available.");

			await provider.ProvisionAsync();

			return Ok(true);
		}

	}

}
