/*
 * Abstract base for core services that reaches the utility services through a factory taken from
 * CoreDependencies, resolved through its Value only when Utility is read.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core
{
    public abstract class CoreService
        : AttainModuleService, IUtilityService, IServiceWithCache
    {
        private ExportFactory<IUtilityServices> _utilityServices;
        protected IUtilityServices Utility => _utilityServices.Value;

        protected CoreService(CoreDependencies coreDependencies)
            : base(coreDependencies)
        {
            _utilityServices = coreDependencies.UtilityServices;
        }
    }
}
