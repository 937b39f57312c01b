/*
 * Gives administrators a server-side cache purge and a list of peer-access entries that they can
 * read, add to and remove from. The purge goes through the injected IPurgeAttainCache, while the
 * peer-access actions go through Core.Settings.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Api.Configuration.Filters;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Cache;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Controllers.Admin;

/// <summary>
/// The route puts the letter a before the version, so these actions live under
/// api/a7/configuration.
/// </summary>
[Authorize]
[ApiController]
[Route("api/a{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class ConfigurationController(ExportFactory<IAdminServices> adminServices, ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies, IPurgeAttainCache purgeCache) : AttainAdminController(adminServices, coreServices, coreDependencies) {
    /// <summary>
    /// Keeps the injected purge service, which is the only dependency not handed on to the base
    /// controller.
    /// </summary>
    private readonly IPurgeAttainCache _purgeCache = purgeCache;

    /// <summary>
    /// RequiresAdministrator sits on this action alone. The peer-access actions rely only on the
    /// class-level Authorize.
    /// </summary>
    [HttpGet("cache/purge")]
    [RequiresAdministrator]
    [LogException("purge the server-side cache")]
    public async Task<bool> PurgeCache() {
        // Purge runs synchronously. Task.FromResult only wraps the constant, so the answer is true
        // whenever Purge returns.
        _purgeCache.Purge();
        return await Task.FromResult(true);
    }

    [HttpGet("peerAccess")]
    [LogException("get the peer access configuration")]
    public async Task<ICollection<SecPeerAccessItemModel>> PeerAccess() => await Core.Settings.GetPeerAccessAsync();

    /// <summary>
    /// The item is bound from the body, and the bool from Core.Settings is returned unchanged.
    /// </summary>
    [HttpPost("addPeerAccess")]
    [LogException("add new peer access")]
    public async Task<bool> AddPeerAccess(SecPeerAccessItemModel item) => await Core.Settings.AddPeerAccessAsync(item);

    /// <summary>
    /// Removal is a GET, with id taken from the query string.
    /// </summary>
    [HttpGet("removePeerAccess")]
    [LogException("remove peer access for {id}")]
    public async Task<bool> RemovePeerAccess(int id) => await Core.Settings.RemovePeerAccessAsync(id);
}
