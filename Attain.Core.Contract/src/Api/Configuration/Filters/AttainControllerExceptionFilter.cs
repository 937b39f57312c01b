/*
 * Turns an unhandled exception from a controller action into a logged JSON error response. The
 * failure location comes from the LogExceptionAttribute on the action method when one is present,
 * filled with the arguments the scope filter stored in HttpContext.Items. Without the attribute,
 * the controller and action names are used. Validation errors become 400 responses that carry
 * their error list, other exceptions become 500 responses, and every response from this filter
 * gets an error marker header.
 */
using Attain.Contract.Logging;
using Attain.Contract.Models;
using Attain.Core.Contract.Aspects;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace Attain.Api.Configuration.Filters
{
    [Export(typeof(AttainControllerExceptionFilter))]
    public class AttainControllerExceptionFilter : IExceptionFilter
    {
        private readonly ExportFactory<ILog> _logFactory;
        /// <summary>
        /// The logger is taken from the factory on each use rather than at construction.
        /// </summary>
        private ILog Log => _logFactory.Value;

        public AttainControllerExceptionFilter(ExportFactory<ILog> logFactory)
        {
            _logFactory = logFactory;
        }


        public void OnException(ExceptionContext context)
        {
            var exception = context.Exception;

            // Only controller actions are supported; any other descriptor makes the filter itself
            // throw.
            var actionDescriptor = context.ActionDescriptor as ControllerActionDescriptor ?? throw new AttainReflectionException("Cannot get action descriptor from the exception context");
            var methodInfo = actionDescriptor.MethodInfo;
            var aspect = methodInfo.GetCustomAttribute<LogExceptionAttribute>(true);
            // This is null when the scope filter stored nothing for this request, and the
            // attribute is then formatted without arguments.
            var args = context.HttpContext.Items["ActionArguments"] as IDictionary<string, object>;
            // Without the attribute, a failing OrdersController.Get gives "execute a controller
            // action Orders.Get", so the message reads "Error trying to execute a controller
            // action Orders.Get."
            var errorLocation = aspect?.FormatMessage(args, false) ?? $"execute a controller action {actionDescriptor.ControllerName}.{actionDescriptor.ActionName}";

            if (exception is ValidationException validationError)
            {
                var message = $"Validation error trying to {errorLocation}.";
                Log.Warning(exception, message);

                context.Result = new ObjectResult(new
                {
                    message,
                    validationError.Errors,
                })
                {
                    StatusCode = StatusCodes.Status400BadRequest,
                };
            }
            else if (exception is AttainException attainException)
            {
                // An AttainException's own message is sent to the client as it is, without the
                // location text.
                var message = attainException.Message;
                Log.Error(exception, message);

                context.Result = new ObjectResult(new
                {
                    message,
                })
                {
                    StatusCode = StatusCodes.Status500InternalServerError
                };

            } else
            {
                var message = $"Error trying to {errorLocation}.";
                Log.Error(exception, message);

                context.Result = new ObjectResult(new
                {
                    message,
                })
                {
                    StatusCode = StatusCodes.Status500InternalServerError
                };
            }

            context.HttpContext.Response?.Headers?.Append("x-attain-response", "error");
            // Marking the exception handled makes the framework send context.Result instead of
            // rethrowing.
            context.ExceptionHandled = true;
        }
    }
}
