/*
 * Defines the dependency bundles that module services receive through their constructors, as a
 * chain of classes that each pass their shared arguments to their base. The generic root stores
 * the cache, settings, jobs factory, logger factory, database context factory and account context.
 * The non-generic and utility layers fix the storage type to AttainDbContext, and the utility
 * layer adds factories for utility and core services. CoreModuleDependencies is the only class
 * here that is not abstract, and it carries the Export attribute.
 */
using Attain.Contract;
using Attain.Core.Contract.Cache;
using Microsoft.EntityFrameworkCore;
using Attain.Storage;
using Attain.Contract.Logging;
using System;
using Microsoft.Extensions.DependencyInjection;
using Attain.Storage.Contract;

namespace Attain.Core.Contract
{
    // have to be marked with export
    // so that the NewContractResolver will inject
    // ExportFactories and Lazy containers
    [Export]
    public class CoreModuleDependencies 
        : AttainUtilityModuleDependencies
    {
        public CoreModuleDependencies(
            IAttainCache cache,
            AttainSettings attainSettings,
            ExportFactory<IUtilityServices> utilityServices,
            ExportFactory<ICoreServices> coreServices, 
            ExportFactory<IJobsService> jobsServiceFactory, 
            ExportFactory<ILog> asyncLogFactory,
            IDbContextFactory<AttainDbContext> asyncDbFactory,
            IAccountContextService accountContextService
            ) : base (cache, attainSettings,
                utilityServices, coreServices,
                jobsServiceFactory, asyncLogFactory,
                asyncDbFactory, accountContextService)
        {
            UtilityServices = utilityServices;
            CoreServices = coreServices;
        }
    }

    /// <summary>
    /// Derives from the generic root directly, not from the non-generic AttainModuleDependencies. A
    /// CoreModuleDependencies therefore fits constructors that take
    /// AttainModuleDependencies&lt;AttainDbContext&gt;, but not the constructor of the non-generic
    /// AttainModuleService.
    /// </summary>
    public abstract class AttainUtilityModuleDependencies
        : AttainModuleDependencies<AttainDbContext>
    {
        public ExportFactory<IUtilityServices> UtilityServices;

        public ExportFactory<ICoreServices> CoreServices;

        public AttainUtilityModuleDependencies(
            IAttainCache cache,
            AttainSettings attainSettings,
            ExportFactory<IUtilityServices> utilityServices,
            ExportFactory<ICoreServices> coreServices, 
            ExportFactory<IJobsService> jobsServiceFactory, 
            ExportFactory<ILog> asyncLogFactory,
            IDbContextFactory<AttainDbContext> asyncDbFactory,
            IAccountContextService accountContextService
            ) : base (cache, attainSettings,
                jobsServiceFactory, asyncLogFactory,
                asyncDbFactory, accountContextService)
        {
            UtilityServices = utilityServices;
            CoreServices = coreServices;
        }
    }

    public abstract class AttainModuleDependencies
        : AttainModuleDependencies<AttainDbContext>
    {
        public AttainModuleDependencies(
            IAttainCache cache,
            AttainSettings attainSettings,
            ExportFactory<IJobsService> jobsServiceFactory, 
            ExportFactory<ILog> asyncLogFactory,
            IDbContextFactory<AttainDbContext> asyncDbFactory,
            IAccountContextService accountContextService
            ) : base (cache, attainSettings, 
                jobsServiceFactory, asyncLogFactory,
                asyncDbFactory, accountContextService)
        {
        }
    }

    public abstract class AttainModuleDependencies<
        TStorageContext>
        where TStorageContext : StorageContext
    {
        /// <summary>
        /// These fields are public and writable, so anything holding the bundle can replace a
        /// dependency after construction; only AttainSettings is readonly.
        /// </summary>
        public IAttainCache Cache;
        
        public ExportFactory<IJobsService> JobsServiceFactory;

        public ExportFactory<ILog> AsyncLogFactory;

        public IDbContextFactory<TStorageContext> AsyncDbFactory;

        public IAccountContext AccountContext;

        public readonly AttainSettings AttainSettings;

        /// <summary>
        /// No argument is checked for null here; a null factory shows up only when a service first
        /// uses it.
        /// </summary>
        public AttainModuleDependencies(
            IAttainCache cache,
            AttainSettings attainSettings,
            ExportFactory<IJobsService> jobsServiceFactory, 
            ExportFactory<ILog> asyncLogFactory,
            IDbContextFactory<TStorageContext> asyncDbFactory,
            IAccountContextService accountContextService
            )
        {
            this.Cache = cache;
            this.AttainSettings = attainSettings;
            this.JobsServiceFactory = jobsServiceFactory;
            this.AsyncLogFactory = asyncLogFactory;
            this.AsyncDbFactory = asyncDbFactory;
            // The account context service object is stored in the IAccountContext field, so it is
            // the same object that AttainModuleService exposes as AccountContext.
            this.AccountContext = accountContextService;
        }
    }
}
