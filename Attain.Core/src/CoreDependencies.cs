/*
 * Defines two dependency bundles that module services take in their constructors. Both pass the
 * same shared set (cache, settings, jobs factory, log factory, database context factory and
 * account context service) to AttainModuleDependencies. CoreDependencies is exported with scoped
 * lifetime and also carries a factory for the utility services, which CoreService, UtilityService
 * and JobsService use.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Cache;
using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core
{
    [Export(DependencyScope.Scoped)]
    public class CoreDependencies
        : AttainModuleDependencies
    {
        /// <summary>
        /// Public and writable; the base classes read it only once, in their constructors, so a
        /// later reassignment does not reach services already built.
        /// </summary>
        public ExportFactory<IUtilityServices> UtilityServices;

        public CoreDependencies(
            IAttainCache cache,
            AttainSettings attainSettings,
            ExportFactory<IUtilityServices> utilityServices,
            ExportFactory<IJobsService> jobsServiceFactory,
            ExportFactory<ILog> asyncLogFactory,
            IDbContextFactory<AttainDbContext> asyncDbFactory,
            IAccountContextService accountContextService
        )
            : base(cache, attainSettings, jobsServiceFactory, asyncLogFactory, asyncDbFactory, accountContextService)
        {
            UtilityServices = utilityServices;
        }
    }

    /// <summary>
    /// Unlike CoreDependencies, it carries no utility-services factory, so a service built from it
    /// cannot reach IUtilityServices through this bundle.
    /// </summary>
    [Export]
    public class UtilityDependencies
        : AttainModuleDependencies
    {
        public UtilityDependencies
        (
            IAttainCache cache,
            AttainSettings attainSettings,
            ExportFactory<IJobsService> jobsServiceFactory,
            ExportFactory<ILog> asyncLogFactory,
            IDbContextFactory<AttainDbContext> asyncDbFactory,
            IAccountContextService accountContextService) :
            base(cache, attainSettings, jobsServiceFactory, asyncLogFactory, asyncDbFactory, accountContextService)
        {
        }
    }
}
