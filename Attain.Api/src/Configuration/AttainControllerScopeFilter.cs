/*
 * Gives each request its own dependency-injection scope and shapes the response. On resource entry
 * a child scope is created and Sfx is pointed at it. On resource exit that scope is disposed and
 * Sfx is pointed back at the root provider captured in the constructor. Before the action runs, a
 * new correlation ID is set for the debug log lines and the bound arguments are stored in
 * HttpContext.Items for the exception filter. Before the result runs, requests marked legacy have
 * their object value wrapped in AttainResponse and written directly, and all other requests get a
 * done marker header.
 */
using Attain.Contract;
using Attain.Core.Contract.Extensions;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using System.Text;
using System.Text.Json;

namespace Attain.Api.Configuration
{
    [Export(typeof(AttainControllerScopeFilter))]
    public class AttainControllerScopeFilter : IResourceFilter, IActionFilter, IResultFilter
    {
        private IServiceProvider _serviceProvider;
        private IServiceScope? _currentScope;
        private Guid _correlationID;

        public AttainControllerScopeFilter()
        {
            // Captured once so OnResourceExecuted can restore it; construction fails if Sfx has no
            // current provider.
            _serviceProvider = Sfx.Current ?? throw new AttainDependencyException("The Service Interceptor cannot acquire current service provider.");
        }

        public void OnResourceExecuting(ResourceExecutingContext context)
        {
            // Runs before model binding and the action, so services resolved through Sfx during
            // the request come from this scope.
            _currentScope = _serviceProvider.CreateScope();
            Sfx.SetResolver(_currentScope.ServiceProvider);
        }

        public void OnActionExecuting(ActionExecutingContext context)
        {
            _correlationID = Guid.NewGuid();

            WriteConsole.Debug($"executing action '{_correlationID}'");
            // AttainControllerExceptionFilter reads this key back as IDictionary<string, object>
            // to describe a failing call.
            context.HttpContext.Items["ActionArguments"] = context.ActionArguments;
        }

        public void OnActionExecuted(ActionExecutedContext context) 
        {
            WriteConsole.Debug($"finished executing action '{_correlationID}'");
        }


        public void OnResultExecuting(ResultExecutingContext context)
        {
            if (context.Result is IAsyncResult || context.HttpContext.Response.HasStarted) // a streamed answer (SSE) has sent its headers already
            {
                return;
            }

            var request = context.HttpContext.Request;
            var mode = request.Headers["x-attain-request"].FirstOrDefault();
            // A missing header yields null, which does not match, so those requests take the else
            // branch.
            if (string.Equals(mode, "legacy", StringComparison.OrdinalIgnoreCase))
            {
                // Legacy requests whose result is not an ObjectResult pass through unchanged and
                // get no marker header.
                if (context.Result is ObjectResult objectResult)
                {
                    // 2) lấy giá trị gốc
                    var originalValue = objectResult.Value;

                    // 3) gói lại vào 1 object mới
                    objectResult.Value = new AttainResponse()
                    {
                        Success = true,
                        Result = originalValue,   // ✅ nửa sau là giá trị gốc
                    };
                    var options = new JsonSerializerOptions
                    {
                        PropertyNamingPolicy = null
                    }; // giữ nguyên tên properties

                    var dynamicJson = JsonSerializer.Serialize(objectResult.Value, options);
                    context.HttpContext.Response.ContentType = "application/json";
                    context.HttpContext.Response.Body.WriteAsync(Encoding.UTF8.GetBytes(dynamicJson)).AsTask().GetAwaiter().GetResult();
                    // The body has already been written here, and cancelling stops the framework
                    // from formatting and writing the result a second time.
                    context.Cancel = true;
                }
            }
            else
            {
                // The early return above means the response has not started yet, so headers can
                // still be added.
                context.HttpContext.Response.Headers.Append("x-attain-response", "done");
            }
        }

        public void OnResultExecuted(ResultExecutedContext context)
        {

        }

        public void OnResourceExecuted(ResourceExecutedContext context)
        {
            // Disposes the request's scoped services and resets Sfx, so nothing is resolved from a
            // disposed scope after the request.
            _currentScope?.Dispose();
            _currentScope = null;
            Sfx.SetResolver(_serviceProvider);
        }
    }
}
