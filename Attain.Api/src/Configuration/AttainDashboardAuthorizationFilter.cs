/*
 * Gates the Hangfire dashboard on a JWT validated with the same parameters as the API's JwtBearer
 * scheme. The token comes from an access_token query value or, when that key is absent, from a
 * cookie. A query token that passes is then stored in that cookie, so later dashboard requests
 * under the cookie path succeed without the query string. Every failure is logged with the client
 * IP and denies access.
 */
using Attain.Contract.Logging;
using Attain.Contract.Models;
using Hangfire.Dashboard;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;

namespace Attain.Api.Configuration;

public class AttainDashboardAuthorizationFilter : IDashboardAuthorizationFilter
{
	private const string CookieName = "HangFireCookie";
	private const int CookieExpirationMinutes = 60;

	private readonly string _requiredRole;
	private readonly string _path;

	/// <summary>
	/// _requiredRole appears only in the denial log message; the decision itself rests on the
	/// IsAdmin flag of the account context.
	/// </summary>
	public AttainDashboardAuthorizationFilter(string requiredRole = "Admin", string path = null)
	{
		_requiredRole = requiredRole ?? string.Empty;
		_path = path ?? "/hangfire";
	}

	public bool Authorize(DashboardContext context)
	{
		var httpContext = context.GetHttpContext();
		var services = httpContext.RequestServices;

		var logger = services.GetRequiredService<ExportFactory<ILog>>().Value;
		var clientIp = httpContext.Connection.RemoteIpAddress?.ToString() ?? "unknown";

		// The mere presence of access_token in the query means the cookie is never read, even when
		// the query value is empty.
		var fromQuery = httpContext.Request.Query.TryGetValue("access_token", out var queryToken);
		var rawToken = fromQuery
			? queryToken.FirstOrDefault()
			: httpContext.Request.Cookies[CookieName];

		if (string.IsNullOrEmpty(rawToken))
		{
			logger.Warning("Hangfire dashboard access denied: no token presented (clientIp={0})", clientIp);
			return false;
		}

		var jwtOptions = services.GetRequiredService<IOptionsMonitor<JwtBearerOptions>>().Get(JwtBearerDefaults.AuthenticationScheme);
		var validationParameters = jwtOptions.TokenValidationParameters;

		try
		{
			var handler = new JwtSecurityTokenHandler();
			// ValidateToken throws on a bad signature, an expired token or another rule failure. A
			// missing AttainAccountContext claim leaves accountClaim null, and reading its Value
			// then throws. Both cases land in the catch below.
			var principal = handler.ValidateToken(rawToken, validationParameters, out _);

			var accountClaim = principal.Claims.FirstOrDefault(c => c.Type == "AttainAccountContext");
			var accountContext = JsonConvert.DeserializeObject<AccountContextModel>(accountClaim.Value);

			if (accountContext == null || !accountContext.IsAdmin)
			{
				logger.Warning(
					"Hangfire dashboard access denied: '{0}' lacks role '{1}' (clientIp={2})",
					principal.Identity?.Name ?? "unknown", _requiredRole, clientIp);
				return false;
			}
		}
		catch (Exception ex)
		{
			logger.Error(ex, "Hangfire dashboard JWT validation failed (clientIp={0})", clientIp);
			return false;
		}

		// The cookie is HttpOnly, Secure, SameSite Strict and scoped to _path for 60 minutes. Its
		// lifetime is independent of the token's expiry, and each later request validates the
		// token again.
		if (fromQuery)
		{
			httpContext.Response.Cookies.Append(
				CookieName,
				rawToken,
				new CookieOptions
				{
					HttpOnly = true,
					Secure = true,
					SameSite = SameSiteMode.Strict,
					Path = _path,
					Expires = DateTimeOffset.UtcNow.AddMinutes(CookieExpirationMinutes)
				});
		}

		return true;
	}
}
