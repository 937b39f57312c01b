/*
 * Base class for API controllers. Each derived controller gets scope, exception and usage-logging
 * filters from the service container, and the usage filter's Order of -1000 runs it ahead of the
 * other two. Core, utility and log services are reached through export factories captured at
 * construction.
 */
using Attain.Api.Configuration.Filters;
using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Storage;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Configuration
{
    [ServiceFilter(typeof(AttainControllerScopeFilter))]
    [ServiceFilter(typeof(AttainControllerExceptionFilter))]
    [ServiceFilter(typeof(AttainControllerLogUsageFilter), Order = -1000)]
    public abstract class AttainController : ControllerBase
    {
        /// <summary>
        /// Each access reads Value from the factory captured in the constructor.
        /// </summary>
        protected ICoreServices Core => _coreServices.Value;
        protected IUtilityServices Utility => _utilityServices.Value;
        protected ILog Log => _logService.Value;

        protected AttainSettings AttainSettings { get; private set; }

        private readonly ExportFactory<ICoreServices> _coreServices;
        private readonly ExportFactory<IUtilityServices> _utilityServices;
        private readonly ExportFactory<ILog> _logService;

        protected AttainController(ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies)
        {
            _coreServices = coreServices;
            _utilityServices = coreDependencies.UtilityServices;
            _logService = coreDependencies.AsyncLogFactory;
            // Settings are copied once from the dependencies, and the private setter keeps derived
            // classes from replacing them.
            AttainSettings = coreDependencies.AttainSettings;
        }
    }
}
