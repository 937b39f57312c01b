/*
 * Adds CORS response headers only when the request's Origin names the same host as the request but
 * a different port, and answers such preflight OPTIONS requests itself with 204. Every other
 * request, including ones from other hosts, passes to the next middleware with no CORS headers
 * added.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;

namespace Attain.Api.Configuration;

public class AttainCorsMiddleware
{
    private readonly RequestDelegate _next;

    public AttainCorsMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        var request = context.Request;
        var origin = request.Headers["Origin"].ToString();

        if (!string.IsNullOrEmpty(origin) && Uri.TryCreate(origin, UriKind.Absolute, out var uri))
        {
            var attainHost = request.Host.Host;
            var attainPort = request.Host.Port ?? (request.IsHttps ? 443 : 80);
            bool isCrossDomain = uri.Host == attainHost && uri.Port != attainPort;

            if (isCrossDomain && context.Response != null)
            {
                context.Response.Headers.Append("Access-Control-Allow-Origin", origin);
                context.Response.Headers.Append("Access-Control-Allow-Credentials", "true");
                context.Response.Headers.Append("Access-Control-Allow-Methods", "GET,POST,PUT,DELETE,OPTIONS");
                context.Response.Headers.Append("Access-Control-Allow-Headers", "Content-Type, Authorization, X-Attain-Version, X-Attain-Correlation-Id");
                context.Response.Headers.Append("Access-Control-Expose-Headers", "Authorization, CorrelationIdentifier");
                context.Response.Headers.Append("Vary", "Origin");
                
                // A qualifying preflight stops here with 204 and a max age of one day in seconds,
                // so later middleware never sees it; other qualifying methods continue with the
                // headers already added.
                if (request.Method == HttpMethods.Options)
                {
                    context.Response.Headers.Append("Access-Control-Max-Age", "86400");
                    context.Response.StatusCode = StatusCodes.Status204NoContent;
                    return;
                }
            }
        }

        await _next(context);
    }
}
