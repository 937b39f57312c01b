/*
 * Lets administrators read saved filter favorites and change their active or default state. The
 * lists come from Core.Filters and the changes go through Admin.FilterFavorites. Each change
 * action has three GET routes, so id and scope can be given in the path or in the query.
 */
using System.Collections.Generic;
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Api.Configuration.Filters;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Controllers.Admin;

/// <summary>
/// The route puts the letter a before the version, so these actions live under api/a7/favorites.
/// </summary>
[Authorize]
[ApiController]
[Route("api/a{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class FavoritesController(ExportFactory<IAdminServices> adminServices, ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies) : AttainAdminController(adminServices, coreServices, coreDependencies) {

    [HttpGet("list")]
    [LogException("get filter favorites for administration")]
    public async Task<ICollection<FilterFavoriteModel>> GetFavoritesList() {
        // The arguments are fixed here, so callers cannot choose the key, the scope or the flag.
        var r = await Core.Filters.GetFavoritesAsync("ach", FavoriteScope.Undefined, false);
        return r;
    }

    [HttpGet("list/all")]
    [LogException("get all filter favorites for administration")]
    public async Task<ICollection<FilterFavoriteModel>> GetAllFavoritesList() {
        // Unlike list, this call passes no key or scope.
        var r = await Core.Filters.GetFavoritesAll();
        return r;
    }

    [HttpGet("toggle")]
    [HttpGet("toggle/{id}")]
    [HttpGet("toggle/{id}/{scope}")]
    [LogException("toggle the favorite #{id} active state")]
    public async Task<bool> Toggle(int id, FavoriteScope scope) {
        var r = await Admin.FilterFavorites.ToggleActiveAsync(id, scope);
        return r;
    }

    [HttpGet("active")]
    [HttpGet("active/{id}/{active}")]
    [HttpGet("active/{id}/{active}/{scope}")]
    [LogException("set the favorite #{id} active state to '{active}'")]
    public async Task<bool> Active(int id, bool active, FavoriteScope scope) {
        var r = await Admin.FilterFavorites.SetActiveAsync(id, active, scope);
        return r;
    }

    [HttpGet("default")]
    [HttpGet("default/{id}")]
    [HttpGet("default/{id}/{scope}")]
    [LogException("set favorite #{id} as default")]
    public async Task<int> Default(int id, FavoriteScope scope) {
        // Returns an int from the service rather than the bool the other change actions give.
        var r = await Admin.FilterFavorites.SetDefaultAsync(id, scope);
        return r;
    }
}
