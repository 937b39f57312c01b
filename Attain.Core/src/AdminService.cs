/*
 * Base of the admin services (src/Admin): the module service members (Db, Log, Cache, Jobs,
 * AccountContext) and the utility services, like CoreService.
 */
using Attain.Core.Contract;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core
{
    public abstract class AdminService
        : AttainModuleService, IAdminService, IServiceWithCache
    {
        private ExportFactory<IUtilityServices> _utilityServices;
        protected IUtilityServices Utility => _utilityServices.Value;

        protected AdminService(CoreDependencies coreDependencies)
            : base(coreDependencies)
        {
            _utilityServices = coreDependencies.UtilityServices;
        }
    }
}
