/*
 * Bundles the cache, settings, job and log factories, SourcesDbContext factory and account
 * context, and passes them unchanged to the shared module dependency base.
 */
using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Core.Contract;
using Attain.Core.Contract.Cache;
using Attain.Module.Sources.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Sources.Core;

/// <summary>
/// Exported so Sources core services receive these dependencies as a single constructor argument.
/// </summary>
[Export]
public class SourcesCoreDependencies(
    IAttainCache cache,
    AttainSettings attainSettings,
    ExportFactory<IJobsService> jobServiceFactory,
    ExportFactory<ILog> asyncLogFactory,
    IDbContextFactory<SourcesDbContext> asyncDbFactory,
    IAccountContextService accountContextService)
    : AttainModuleDependencies<SourcesDbContext>(
        cache,
        attainSettings,
        jobServiceFactory,
        asyncLogFactory,
        asyncDbFactory,
        accountContextService);
