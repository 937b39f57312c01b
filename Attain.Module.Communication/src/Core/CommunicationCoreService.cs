/*
 * Declares two abstract module services over the communication database context, with identical
 * constructors, base class and interfaces. Also declares the dependency bundle both of them and
 * the action handlers take. The bundle passes everything except the utility services factory to
 * the module base, and keeps that factory itself as an extra public field.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Logging;
using Attain.Core.Contract;
using Attain.Core.Contract.Cache;
using Attain.Module.Communication.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Communication.Core
{
    public abstract class CommunicationCoreService : AttainModuleService<CommunicationDbContext>, ICommunicationCoreUtilityService, IServiceWithCache
    {
        public CommunicationCoreService(CommunicationCoreDependencies coreDependencies) : base(coreDependencies)
        {
        }
    }

    public abstract class CommunicationCoreUtilityService : AttainModuleService<CommunicationDbContext>, ICommunicationCoreUtilityService, IServiceWithCache
    {
        public CommunicationCoreUtilityService(CommunicationCoreDependencies coreDependencies) : base(coreDependencies)
        {
        }
    }

    /// <summary>
    /// The bundle is exported as transient, so each resolution builds a new instance.
    /// </summary>
    [Export(Microsoft.Extensions.DependencyInjection.DependencyScope.Transient)]
    public class CommunicationCoreDependencies : AttainModuleDependencies<CommunicationDbContext>
    {
        /// <summary>
        /// CommunicationActionHandlerBase reads this field to back its Utility property.
        /// </summary>
        public ExportFactory<IUtilityServices> UtilityServices;

        public CommunicationCoreDependencies(IAttainCache cache, AttainSettings attainSettings, ExportFactory<IUtilityServices> utilityServices, ExportFactory<IJobsService> jobsServiceFactory, ExportFactory<ILog> asyncLogFactory, IDbContextFactory<CommunicationDbContext> asyncDbFactory, IAccountContextService accountContextService) : base(cache, attainSettings, jobsServiceFactory, asyncLogFactory, asyncDbFactory, accountContextService)
        {
            UtilityServices = utilityServices;
        }
    }
}
