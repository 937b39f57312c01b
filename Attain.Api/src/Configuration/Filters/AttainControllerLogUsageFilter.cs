/*
 * Action filter that times each controller action. It starts a stopwatch, awaits the rest of the
 * pipeline, then resolves an ILog through the factory and records the controller name, action name
 * and elapsed time with TraceApi.
 */
using Attain.Contract.Logging;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics;

namespace Attain.Api.Configuration.Filters
{
    /// <summary>
    /// Logs the usage of each controller action: its controller, its name and how long it ran.
    /// </summary>
    [Export(typeof(AttainControllerLogUsageFilter))]
    public class AttainControllerLogUsageFilter : IAsyncActionFilter
    {
        private readonly ExportFactory<ILog> _logFactory;

        public AttainControllerLogUsageFilter(ExportFactory<ILog> logFactory)
        {
            _logFactory = logFactory;
        }

        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            var timer = Stopwatch.StartNew();
            // The time covers everything next() runs, including the action and any later filters.
            await next();
            timer.Stop();

            // The cast assumes a controller action; any other descriptor type throws
            // InvalidCastException.
            var action = (ControllerActionDescriptor)context.ActionDescriptor;
            _logFactory.Value.TraceApi(action.ControllerName, action.ActionName, timer.Elapsed);
        }
    }
}
