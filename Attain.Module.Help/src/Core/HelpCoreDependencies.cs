/*
 * Bundles the cache, settings, job and log factories, the HelpDbContext factory and the account
 * context that each Help service needs, and passes them unchanged to the base typed to
 * HelpDbContext. HelpCoreService and HelpCoreUtilityService both take it in their constructors.
 */
using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Core.Contract;
using Attain.Core.Contract.Cache;
using Attain.Module.Help.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Help.Core;

/// <summary>
/// What every service of the Help module is built with; its storage is <see cref="HelpDbContext"/>.
/// </summary>
[Export(DependencyScope.Transient)]
public class HelpCoreDependencies : AttainModuleDependencies<HelpDbContext>
{
    /// <summary>
    /// The arguments go to the base in the same order, with no checks.
    /// </summary>
    public HelpCoreDependencies(
        IAttainCache cache,
        AttainSettings attainSettings,
        ExportFactory<IJobsService> jobsServiceFactory,
        ExportFactory<ILog> asyncLogFactory,
        IDbContextFactory<HelpDbContext> asyncDbFactory,
        IAccountContextService accountContextService)
        : base(cache, attainSettings, jobsServiceFactory, asyncLogFactory, asyncDbFactory, accountContextService)
    {
    }
}
