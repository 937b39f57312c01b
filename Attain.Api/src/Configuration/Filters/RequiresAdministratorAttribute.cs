namespace Attain.Api.Configuration.Filters;

using System;
using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Contract.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Restricts an endpoint to callers whose session belongs to an administrator.
/// </summary>
/// <remarks>
/// An endpoint marked with it answers a non-administrator with 403 and never reaches the
/// action.
/// </remarks>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public sealed class RequiresAdministratorAttribute : Attribute, IResourceFilter
{
    /// <inheritdoc />
    public void OnResourceExecuting(ResourceExecutingContext context)
    {
        if (!IsAdministrator(context.HttpContext))
        {
            context.Result = new StatusCodeResult(StatusCodes.Status403Forbidden);
        }
    }

    /// <inheritdoc />
    public void OnResourceExecuted(ResourceExecutedContext context)
    {
    }

    internal static bool IsAdministrator(Microsoft.AspNetCore.Http.HttpContext httpContext)
    {
        IAccountContext accountContext = httpContext.RequestServices.GetService<IAccountContext>();
        AccountContextModel account = accountContext?.Current;

        return account is not null && account.IsAdmin;
    }
}
