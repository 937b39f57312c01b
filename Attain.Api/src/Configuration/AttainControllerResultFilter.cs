using System.Reflection;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Attain.Contract;
using Attain.Core.Contract;

namespace Attain.Api.Configuration;

/// <summary>
/// Intercepts all ObjectResult controller responses and wraps them in AttainResponse,
/// attaching the current account's settings and feature granted list.
/// Skipped for controllers/actions decorated with NoAttainResponseAttribute.
/// </summary>
public class AttainControllerResultFilter : IAsyncResultFilter
{
    private static readonly string _attainVersion =
        FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;

    private readonly ExportFactory<ICoreServices> _coreServicesFactory;

    private readonly IAccountContext _accountContext;

    private ICoreServices Core => _coreServicesFactory.Value;

    public AttainControllerResultFilter(ExportFactory<ICoreServices> coreServicesFactory, IAccountContext accountContext)
    {
        // Do not resolve ICoreServices here — the account context is not available yet.
        _coreServicesFactory = coreServicesFactory;
        _accountContext = accountContext;
    }

    public async Task OnResultExecutionAsync(ResultExecutingContext context, ResultExecutionDelegate next)
    {
        if (context.Result is ObjectResult result)
        {
            var serializerSettings = new JsonSerializerSettings
            {
                ContractResolver = context.HttpContext.Request.Headers["X-Attain-Version"].ToString() == string.Empty
                    ? new CamelCasePropertyNamesContractResolver()
                    : new DefaultContractResolver(),
                NullValueHandling = NullValueHandling.Include,
                // Break reference cycles at the serializer.
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };

            // Endpoints that already envelope their own response shape opt in
            // via [NoAttainResponse] so the filter serializes them as-is rather than nesting them a
            // second time inside AttainResponse.Result.
            var skipEnvelope = context.ActionDescriptor.EndpointMetadata
                .OfType<NoAttainResponseAttribute>()
                .FirstOrDefault();

            var jsonBody = skipEnvelope is not null
                ? JsonConvert.SerializeObject(result.Value, serializerSettings)
                : JsonConvert.SerializeObject(AsAttainResponse(result.Value), serializerSettings);

            context.HttpContext.Response.StatusCode = result.StatusCode ?? context.HttpContext.Response.StatusCode;
            context.HttpContext.Response.ContentType = "application/json";
            await context.HttpContext.Response.WriteAsync(jsonBody);
        }
        else
        {
            await next();
        }
    }

    public AttainResponse<T> AsAttainResponse<T>(T result)
    {
        var type = result?.GetType();
        // Match models with an int Id and a string Type.
        var subject = type != null &&
            type.GetProperties().FirstOrDefault(p => p.Name == "Id" && p.PropertyType == typeof(int)) != null &&
            type.GetProperties().FirstOrDefault(p => p.Name == "Type" && p.PropertyType == typeof(string)) != null
            ? new { Id = (int)type.GetProperty("Id").GetValue(result), Type = (string)type.GetProperty("Type").GetValue(result) }
            : null;
        // An answer to a request without a signed-in account carries none of the account's parts.
        var signedIn = _accountContext.Current != null;

        var response = new AttainResponse<T>()
        {
            Success = true,
            Result = result,
            AttainVersion = _attainVersion,
            Features = signedIn ? Core.Licenses.GetFeaturesForCurrentAccount() : null,
            AccountSettings = signedIn ? Core.Accounts.GetSettings() : null,
            SiteSettings = Core.Settings.GetSiteSettings(true),
            Security = signedIn && subject != null
                ? Core.Security.GetSecuritySettingsAsync(subject.Id, subject.Type).GetAwaiter().GetResult()
                : null
        };

        return response;
    }
}
