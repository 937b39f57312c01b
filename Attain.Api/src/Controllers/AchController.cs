/*
 * Serves authorized version-7 POST endpoints that return achievements shaped for different layouts
 * (graphical, grid, list, matrix, nested and preview), plus a paged fetch. Each layout action
 * takes an optional filter body. When the body is empty, it asks the filter service for a filter
 * built from the fav id, the custom string, a layout key and the "Achievements" area. It then
 * applies query-string overrides for sort and workspace before handing the model to the
 * achievements service. The controller keeps no state; all data work goes through the inherited
 * Core member.
 */
using Asp.Versioning;

using Attain.Api.Configuration;
using Attain.Contract;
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
    /// <summary>
    /// These class-level attributes make every action require authorization and mount it under
    /// api/v{version}/Ach, declared for API version 7.
    /// </summary>
    [Authorize]
    [ApiController]
    [Route("api/v{version:apiVersion}/[controller]")]
    [ApiVersion("7")]
    public class AchController : AttainController
    {
        public AchController(ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies) : base(coreServices, coreDependencies) { }

        [HttpPost("fetch")]
        [LogException("fetch a list of achievements")]
        public async Task<PageableListModel<CacheAchModel>> Fetch(PageableRequestModel<FilterSyncModel> request)
        {
            // Only Data is the filter. Paging comes from the wrapper's Skip and Take, so one body
            // carries both.
            var filter = request.Data;
            return await Core.Achievements.FetchAchievementsAsync(filter, request.Skip, request.Take);
        }

        [HttpPost("graphical")]
        [LogException("get achievements for graphical layout")]
        public async Task<GraphicalModel> Graphical([FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] FilterModel filter, int fav = 0, string? custom = null, int? level = null, int? sortBy = null, int? workspaceId = null)
        {
            // EmptyBodyBehavior.Allow lets filter bind as null on an empty body, and the
            // null-coalescing then looks up a filter with the "graphical" key. A supplied body
            // always wins, and fav and custom are then ignored.
            var model = filter ?? await Core.Filters.GetFilterForFavoriteOrOptionsAsync(fav, custom, "graphical", "Achievements");
            // The sort is replaced only when it differs from the current InternalRef, and a
            // missing SortOption compares as null, so it is replaced too. For example, sortBy=5
            // over InternalRef 2 yields a new option with Id 5 and InternalRef 5. If InternalRef
            // is already 5, the existing option is kept.
            if (sortBy.HasValue && model.SortOption?.InternalRef != sortBy.Value)
                model.SortOption = new SortOptionItemModel { Id = sortBy.Value, InternalRef = sortBy.Value };
            // The workspace override applies whether the filter came from the body or from the
            // lookup.
            if (workspaceId.HasValue)
                model.WorkspaceId = workspaceId.Value;
            // level is passed on as-is and may be null here.
            return await Core.Achievements.GetAchievementsGraphicalAsync(model, level);
        }

        [HttpPost("grid")]
        [LogException("get achievements for grid layout")]
        public async Task<GridModel> Grid([FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] FilterModel filter, int fav = 0, string? custom = null, int parentId = 0, int skip = 0, int take = int.MaxValue, int? level = null, int? workspaceId = null)
        {
            // Grid takes no sortBy, and it shares the "list" lookup key with the List action.
            var model = filter ?? await Core.Filters.GetFilterForFavoriteOrOptionsAsync(fav, custom, "list", "Achievements");
            if (workspaceId.HasValue)
                model.WorkspaceId = workspaceId.Value;
            // take defaults to int.MaxValue, so a request without take asks for everything after
            // skip.
            return await Core.Achievements.GetAchievementsGridAsync(model, parentId, skip, take, level);
        }

        [HttpPost("list")]
        [LogException("get achievements for list layout")]
        public async Task<PageableListModel<AchItemModel>> List([FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] FilterModel filter, int skip = 0, int take = int.MaxValue, int fav = 0, string? custom = null, int? sortBy = null, int? workspaceId = null)
        {
            var model = filter ?? await Core.Filters.GetFilterForFavoriteOrOptionsAsync(fav, custom, "list", "Achievements");
            if (sortBy.HasValue && model.SortOption?.InternalRef != sortBy.Value)
                model.SortOption = new SortOptionItemModel { Id = sortBy.Value, InternalRef = sortBy.Value };
            if (workspaceId.HasValue)
                model.WorkspaceId = workspaceId.Value;
            return await Core.Achievements.GetAchievementsListAsync(model, skip, take);
        }

        [HttpPost("matrix")]
        [LogException("get achievements for matrix layout")]
        public async Task<MatrixModel> Matrix([FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] FilterModel filter, int fav = 0, string? custom = null, int? level = null, int? sortBy = null, int? workspaceId = null)
        {
            // The lookup uses the "matrix" layout key.
            var model = filter ?? await Core.Filters.GetFilterForFavoriteOrOptionsAsync(fav, custom, "matrix", "Achievements");
            if (sortBy.HasValue && model.SortOption?.InternalRef != sortBy.Value)
                model.SortOption = new SortOptionItemModel { Id = sortBy.Value, InternalRef = sortBy.Value };
            if (workspaceId.HasValue)
                model.WorkspaceId = workspaceId.Value;
            // Unlike the other layouts, a missing level becomes 3 before it reaches the matrix
            // builder.
            return await Core.Achievements.GetAchievementsMatrixAsync(model, level ?? 3);
        }

        [HttpPost("nested")]
        [LogException("get achievements for nested layout")]
        public async Task<NestedModel> Nested([FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] FilterModel filter, int skip = 0, int take = int.MaxValue, int fav = 0, string? custom = null, int parentId = 0, int? level = null, int? sortBy = null, int? workspaceId = null)
        {
            // The lookup uses the "nested" layout key; parentId, skip, take and level go straight
            // to the nested builder.
            var model = filter ?? await Core.Filters.GetFilterForFavoriteOrOptionsAsync(fav, custom, "nested", "Achievements");
            if (sortBy.HasValue && model.SortOption?.InternalRef != sortBy.Value)
                model.SortOption = new SortOptionItemModel { Id = sortBy.Value, InternalRef = sortBy.Value };
            if (workspaceId.HasValue)
                model.WorkspaceId = workspaceId.Value;
            return await Core.Achievements.GetAchievementsNestedAsync(model, parentId, skip, take, level);
        }

        [HttpPost("preview")]
        [LogException("get achievements for preview layout")]
        public async Task<PageableListModel<AchItemModel>> Preview([FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] FilterModel filter, int skip = 0, int take = int.MaxValue, int fav = 0, string? custom = null, int? sortBy = null, int? workspaceId = null)
        {
            // Preview looks up its filter under its own "preview" key.
            var model = filter ?? await Core.Filters.GetFilterForFavoriteOrOptionsAsync(fav, custom, "preview", "Achievements");
            if (sortBy.HasValue && model.SortOption?.InternalRef != sortBy.Value)
                model.SortOption = new SortOptionItemModel { Id = sortBy.Value, InternalRef = sortBy.Value };
            if (workspaceId.HasValue)
                model.WorkspaceId = workspaceId.Value;
            // It calls the same list service as List, so the two differ only through the filter
            // that is looked up.
            return await Core.Achievements.GetAchievementsListAsync(model, skip, take);
        }
    }
}
