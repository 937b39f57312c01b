/*
 * Lists individuals for authorized version 7 clients. Fetch pages through cached individual
 * records with a posted sync filter. List and Nested take a posted filter or build one, scope it
 * to an optional workspace, and page the results, either flat or nested under a parent id.
 */
using Asp.Versioning;

using Attain.Api.Configuration;
using Attain.Contract.Models;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Controllers
{

    [Authorize]
    [ApiController]
    [Route("api/v{version:apiVersion}/[controller]")]
    [ApiVersion("7")]
	public class IndController(ExportFactory<ICoreServices> coreServices,
		CoreDependencies coreDependencies)
			: AttainController(coreServices, coreDependencies)
    {

		[HttpPost("fetch")]
		[LogException("fetch a list of individuals")]
		public async Task<PageableListModel<CacheIndModel>> Fetch(PageableRequestModel<FilterSyncModel> request)
		{
			// The filter in Data and the page bounds in Skip and Take all come from one posted
			// body.
			var filter = request.Data;
			return await Core.Individuals.FetchIndividualsAsync(filter, request.Skip, request.Take);
		}


		[HttpPost("list")]
		[LogException("get list of individuals")]
		public async Task<PageableListModel<IndItemModel>> List([FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] FilterModel filter, int skip = 0, int take = int.MaxValue,
			int fav = 0, string? custom = null, int? workspaceId = null)
		{
			// Without a body, the filter is built from the favorite id fav, the custom value, the
			// "list" layout and "Individuals"; a posted filter is used as is.
			filter ??= Core.Filters.GetFilterForFavoriteOrOptions(fav, custom, "list", "Individuals");
			// A workspaceId query value overrides the filter's WorkspaceId, whether the filter was
			// posted or built.
			if (workspaceId.HasValue)
				filter.WorkspaceId = workspaceId.Value;
			return await Core.Individuals.GetListAsync(filter, skip, take);
		}


		[HttpPost("nested")]
		[LogException("get nested individuals data")]
		public async Task<NestedModel> Nested([FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] FilterModel filter, int fav = 0, string? custom = null, int parentId = 0,
			int skip = 0, int take = int.MaxValue, int? level = null, int? workspaceId = null)
		{
			filter ??= Core.Filters.GetFilterForFavoriteOrOptions(fav, custom, "list", "Individuals");
			if (workspaceId.HasValue)
				filter.WorkspaceId = workspaceId.Value;
			return await Core.Individuals.GetNestedAsync(filter, parentId, skip, take, level);
		}

	}

}
