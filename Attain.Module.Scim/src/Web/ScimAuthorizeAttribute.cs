using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Contract.Models;
using Attain.Module.Scim.Core;
using Attain.Module.Scim.Storage;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Attain.Contract.Logging;

namespace Attain.Module.Scim.Web
{
    /// <summary>
    /// Marks a controller or action as a SCIM endpoint. Such endpoints are called by clients and not by users of Attain,
    /// so instead of an authenticated Attain user a Bearer token, the SCIM Module Authentication Token of the Attain site,
    /// authorizes the request. This attribute also checks that the module is enabled and logs the SCIM requests.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class ScimAuthorizeAttribute : Attribute, IAsyncResourceFilter
    {
        private const string ScimUserAgentPrefix = "AttainScim";

        /// <summary>
        /// Verifies the request made by a SCIM identity provider, establishes an administrator identity
        /// context for the request since the SCIM request is made without an authenticated Attain user, and
        /// logs the SCIM request and its response.
        /// </summary>
        public async Task OnResourceExecutionAsync(ResourceExecutingContext context, ResourceExecutionDelegate next)
        {
            IServiceProvider services = context.HttpContext.RequestServices;
            Sfx.SetResolver(services);

            HttpRequest request = context.HttpContext.Request;
            string correlationIdentifier = Guid.NewGuid().ToString();
            // Controllers read this key to locate their own log entries; it's the only per-request channel available.
            context.HttpContext.Items[ScimController.CorrelationIdentifierKey] = correlationIdentifier;
            ScimDbContext db = services.GetRequiredService<ScimDbContext>();

            if (!db.Set<REFSetting>().GetScimSetting<bool>(x => x.ScimModuleEnabled))
            {
                context.Result = ScimController.Error(HttpStatusCode.NotFound, "The SCIM module is disabled.");
                return;
            }

            if (!IsAuthorized(request, db.Set<REFSetting>().GetScimSetting<string>(x => x.ScimModuleToken), out string reason))
            {
                context.HttpContext.Response.Headers.WWWAuthenticate = "Bearer";
                context.Result = ScimController.Error(HttpStatusCode.Unauthorized, reason);
                return;
            }

            SetServiceAccountContext(context, db, correlationIdentifier);

            ILog log = services.GetRequiredService<ILog>();
            string requestIdentifier = $"{request.Method} {request.Path}{request.QueryString}";
            log.Info($"SCIM {correlationIdentifier} <30>: This request was received: {requestIdentifier}.");

            ResourceExecutedContext executed = await next();

            if (executed.Exception != null && !executed.ExceptionHandled)
            {
                // An unhandled exception is logged here.
                log.Error(executed.Exception, $"SCIM Exception {correlationIdentifier} <29>: {executed.Exception.Message}");
            }
            else
            {
                log.Info($"SCIM {correlationIdentifier} <31>: This request was processed: {requestIdentifier}. The status code of response was {context.HttpContext.Response.StatusCode}.");
            }
        }

        /// <summary>
        /// Validates the Authorization header of a SCIM request against the SCIM Module Authentication Token
        /// of the Attain site. The scheme is case insensitive and the credentials are compared in constant time.
        /// </summary>
        /// <param name="request">The SCIM request.</param>
        /// <param name="scimToken">The SCIM Module Authentication Token of the site.</param>
        /// <param name="reason">Empty when the request is authorized; otherwise the reason of the denial.</param>
        internal static bool IsAuthorized(HttpRequest request, string? scimToken, out string reason)
        {
            string header = request.Headers.Authorization.ToString();

            if (string.IsNullOrWhiteSpace(header))
            {
                reason = "Missing credentials";
                return false;
            }
            else
            {
                int separator = header.IndexOf(' ');
                string scheme = separator < 0 ? header : header[..separator];
                string credentials = separator < 0 ? string.Empty : header[(separator + 1)..].Trim();

                if (!scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase))
                {
                    reason = "Invalid credentials";
                    return false;
                }
                else
                {
                    if (string.IsNullOrEmpty(credentials))
                    {
                        reason = "Missing credentials";
                        return false;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(scimToken) || !CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(scimToken), Encoding.UTF8.GetBytes(credentials)))
                        {
                            reason = "Invalid credentials";
                            return false;
                        }
                        else
                        {
                            reason = string.Empty;
                            return true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Establishes the administrator identity context under which a SCIM request is executed, since SCIM
        /// requests are made without an authenticated Attain user.
        /// </summary>
        private static void SetServiceAccountContext(ResourceExecutingContext context, AttainDbContext db, string correlationIdentifier)
        {
            CORAccount admin = db.Set<CORAccount>().AsNoTracking().Include(x => x.Ind).ThenInclude(i => i.Status).OrderBy(x => x.Id).FirstOrDefault(x => x.RoleId == 1)
                ?? throw new InvalidDataException("No administrator account found in the storage to run the SCIM request on its behalf.");

            IAccountContextService accountContext = context.HttpContext.RequestServices.GetRequiredService<IAccountContextService>();
            accountContext.Set(new AccountContextModel
            {
                Id = admin.Id,
                Title = admin.Login!,
                ShortTitle = admin.Login!,
                Name = admin.Login!,
                IndividualId = admin.IndId ?? 0,
                IndividualFirstName = admin.Ind?.FirstName ?? admin.Login!,
                IndividualActive = admin.IndId.HasValue && admin.Ind!.Status.Open,
                RoleId = admin.RoleId,
                UniqueId = admin.UniqueId
            });

            HttpRequest request = context.HttpContext.Request;
            string userAgent = request.Headers.UserAgent.ToString();
            accountContext.SetRequestContext(new RequestContextModel
            {
                RemoteHostAddress = context.HttpContext.Connection.RemoteIpAddress?.ToString() ?? "(unknown)",
                RemoteHostUserAgent = $"{ScimUserAgentPrefix}/7.5.1021 ({(string.IsNullOrEmpty(userAgent) ? "unknown" : userAgent)})",
                RequestHostUrl = $"{request.Scheme}://{request.Host}",
                CorrelationId = Guid.TryParse(correlationIdentifier, out Guid correlationId) ? correlationId : Guid.NewGuid()
            });
        }
    }
}
