/*
 * Builds an HS256-signed JWT holding the account name, the role and the whole AccountContextModel
 * serialized as JSON in the AttainAccountContext claim, which the dashboard filter reads back. The
 * signing key and the DbContext are obtained through Sfx.Resolve, and the expiry comes from a
 * stored sign-in setting.
 */
using System;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;
using Attain.Contract.Models;
using Attain.Storage.Entities;
using Newtonsoft.Json;
using Attain.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Attain.Api.Configuration;

namespace Attain.Api.Configuration;

public static class AttainJwtGenerator
{
	public static string Generate(AccountContextModel accountContext)
	{
		var serializedAccountContext = JsonConvert.SerializeObject(accountContext);

		var claims = new[]
		{
			new Claim(ClaimTypes.Name, accountContext.Name ?? string.Empty),
			new Claim(ClaimTypes.Role, accountContext.Role ?? "None"),
			new Claim("AttainAccountContext", serializedAccountContext)
		};

		var credentials = new SigningCredentials(Sfx.Resolve<IJwtKeyProvider>().Current, SecurityAlgorithms.HmacSha256);

		var token = new JwtSecurityToken(
			claims: claims,
			expires: ResolveExpiration(),
			signingCredentials: credentials);

		return new JwtSecurityTokenHandler().WriteToken(token);
	}

	private static DateTime ResolveExpiration()
	{
		var db = Sfx.Resolve<AttainDbContext>();
		var settings = (SignInExpirationModel)db.Set<REFSetting>().GetSetting<string>(x => x.AccEnforceSignInExpiration);

		// When enforcement is on, the token lives settings.Minutes; for example, 30 gives UtcNow
		// plus 30 minutes. When it is disabled, the token lasts 24 hours.
		if (!settings.Disabled)
			return DateTime.UtcNow.AddMinutes(settings.Minutes);

		return DateTime.UtcNow.AddHours(24);
	}
}
