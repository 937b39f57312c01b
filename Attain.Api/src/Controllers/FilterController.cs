/*
 * Serves authorized version 7 filter endpoints for layout options, saved favorites and the
 * secondary filters active for a posted filter, all through Core.Filters. Options first maps a
 * short subject code to a full subject name, and Secondary1 fixes the subject to "ach" and returns
 * only the identifiers.
 */
using Asp.Versioning;

using Attain.Api.Configuration;
using Attain.Contract.Enums;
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
	public class FilterController(ExportFactory<ICoreServices> coreServices,
		CoreDependencies coreDependencies)
			: AttainController(coreServices, coreDependencies)
    {

		[HttpGet("options")]
		[LogException("get filter options for '{types}' in '{layoutRef}' layout")]
		public async Task<FilterOptionsModel> Options(string types, string layoutRef = "list")
		{
			var names = new[] { "Achievements", "Individuals", "Organizations" };
			// Compares types with the lowercase first three letters of each name, so "ind" picks
			// "Individuals". The comparison is case-sensitive on types, and any other value, such
			// as "Ind" or null, falls back to "Achievements".
			var name = names.FirstOrDefault(x => x.ToLower()[..3] == types) ?? "Achievements";
			return await Core.Filters.GetFilterOptionsAsync(name, layoutRef);
		}


		[HttpGet("favorites")]
		[LogException("get filter favorites for '{types}'")]
		public async Task<ICollection<FilterFavoriteModel>> Favorites(string types)
			=> await Core.Filters.GetFavoritesAsync(types);
		

		[HttpPost("secondary")]
		[LogException("get secondary filters for '{subject}'")]
		public async Task<FilterSecondaryActiveOptionsModel> Secondary(FilterModel filter, string subject)
			=> await Core.Filters.GetSecondaryFiltersActiveOptionsAsync(subject, filter);
		

		[HttpPost("secondary1")]
		[LogException("get secondary filters identifiers for achievements")]
		public async Task<int[]> Secondary1(FilterModel filter)
		{
			var options = await Core.Filters.GetSecondaryFiltersActiveOptionsAsync("ach", filter);
			// A null result or a null id array is returned as an empty array.
			return options?.SecondaryActiveOptionsIds ?? [];
		}

	}

}
