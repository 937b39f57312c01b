/*
 * Bundles the shared services that Hub module code receives. Most of them go to the
 * AttainModuleDependencies base, and it keeps the utility services factory, the only member it
 * adds.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Cache;
using Attain.Module.Hub.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Attain.Contract.Logging;

namespace Attain.Module.Hub.Core
{
    [Export(DependencyScope.Shared)]
    public class HubCoreDependencies : AttainModuleDependencies<HubDbContext>
    {
        public ExportFactory<IUtilityServices> UtilityServices;
        public HubCoreDependencies(
            IAttainCache cache,
            Attain.Contract.AttainSettings attainSettings,
            ExportFactory<IUtilityServices> utilityServices,
            ExportFactory<IJobsService> jobsServiceFactory,
            ExportFactory<ILog> asyncLogFactory,
            IDbContextFactory<HubDbContext> asyncDbFactory,
            Attain.Contract.IAccountContextService accountContextService) :
        base(cache, attainSettings, jobsServiceFactory, asyncLogFactory, asyncDbFactory, accountContextService)
        {
            // The base constructor does not receive this factory, so it is stored here.
            UtilityServices = utilityServices;
        }
    }
}
