using Attain.Api.Configuration.Filters;
using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Core.Contract;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Configuration
{
    /// <summary>
    /// Base of the controllers of the modules (hub, messaging, communication, AI...): the module's
    /// counterpart of the program's AttainController, built with <see cref="CoreModuleDependencies"/>.
    /// </summary>
    [ServiceFilter(typeof(AttainControllerExceptionFilter))]
    public abstract class AttainModuleController : ControllerBase, IActionFilter
    {
        protected ICoreServices Core => _coreServices.Value;
        protected IUtilityServices Utility => _utilityServices.Value;
        protected ILog Log => _logService.Value;

        protected AttainSettings AttainSettings { get; private set; }

        private readonly ExportFactory<ICoreServices> _coreServices;
        private readonly ExportFactory<IUtilityServices> _utilityServices;
        private readonly ExportFactory<ILog> _logService;

        protected AttainModuleController(CoreModuleDependencies coreDependencies)
        {
            _coreServices = coreDependencies.CoreServices;
            _utilityServices = coreDependencies.UtilityServices;
            _logService = coreDependencies.AsyncLogFactory;
            AttainSettings = coreDependencies.AttainSettings;
        }

        // The exception filter names the failed action with its arguments (as the program's scope filter keeps them).
        [NonAction]
        public void OnActionExecuting(ActionExecutingContext context) => context.HttpContext.Items["ActionArguments"] = context.ActionArguments;

        [NonAction]
        public void OnActionExecuted(ActionExecutedContext context) { }
    }
}
