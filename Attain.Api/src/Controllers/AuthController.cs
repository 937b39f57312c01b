/*
 * Serves two anonymous single sign-on entry points: one starts a browser redirect through the adfs
 * scheme, and the other validates a token with the azuread scheme and exchanges it for the
 * platform's own JWT. Both require SingleSignOn to be true, and UseAdfs decides which one is
 * enabled, so at most one works at a time. The Azure AD path resolves the account by principal
 * name through Core.Accounts and has AttainJwtGenerator sign the resulting context.
 */
using System.Threading.Tasks;
using Asp.Versioning;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Attain.Api.Configuration;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Contract.Models;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using System.Security.Claims;

namespace Attain.Api.Controllers;

/// <summary>
/// Authentication controller for ADFS and Azure AD SSO flows
/// </summary>
[AllowAnonymous]
[NoAttainResponse]
[ApiController]
[Route("api/v{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class AuthController: AttainController
{
  /// <summary>
  /// ctor
  /// </summary>
  public AuthController(ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies): base (coreServices, coreDependencies) {}

  /// <summary>Initiates the ADFS SSO login flow by redirecting the browser to ADFS.</summary>
  /// <param name="returnTo">Optional platform key registered in <c>AuthenticationSettings.MobileCallbackUris</c>; it is passed on in the authentication properties.</param>
  /// <returns>Redirect to ADFS, or BadRequest if not configured.</returns>
  [HttpGet]
  [Route("adfs/login")]
  [LogException("initiate ADFS login redirect")]
  public IActionResult AdfsLogin([FromQuery] string returnTo = null)
  {
    // If the Authentication section is null, the null-conditional makes the first test true, so
    // the second operand never dereferences it.
    if (AttainSettings.Authentication?.SingleSignOn != true || !AttainSettings.Authentication.UseAdfs)
    {
      return BadRequest(new { message = "adfs_not_configured" });
    }
    var properties = new AuthenticationProperties();
    // An absent or empty returnTo skips validation and leaves the properties without a returnTo
    // item.
    if (!string.IsNullOrEmpty(returnTo))
    {
      // Reject unregistered keys before redirecting, so the user does not
      // authenticate only to fail afterwards.
      var registered = AttainSettings.Authentication?.MobileCallbackUris;
      // A key is refused when no map is configured, the key is absent, its value is blank, or that
      // value is not an absolute URI; for example, a mapping to a bare "callback" fails.
      if (registered == null || !registered.TryGetValue(returnTo, out var configuredUri)
        || string.IsNullOrWhiteSpace(configuredUri)
        || !System.Uri.TryCreate(configuredUri, System.UriKind.Absolute, out _))
      {
        var logger = HttpContext.RequestServices.GetRequiredService<ILogger<AuthController>>();
        logger.LogWarning("Rejected returnTo key '{ReturnToKey}' in AdfsLogin: not present in MobileCallbackUris (source=AdfsLogin, clientIp={ClientIp})",
          returnTo,
          HttpContext.Connection.RemoteIpAddress?.ToString() ?? "unknown");
        return BadRequest(new { message = "invalid_return_to" });
      }
      // Only the key is stored, not the configured URI.
      properties.Items["returnTo"] = returnTo;
    }
    // Challenge hands the properties to the handler registered as adfs, which performs the
    // redirect.
    return Challenge(properties, "adfs");
  }

  /// <summary>Validates an Azure AD access token and returns an Attain JWT.</summary>
  /// <returns>200 with {token} on success, 401 on invalid token or unknown UPN, 400 if Azure AD not configured.</returns>
  [HttpPost]
  [Route("azuread/token")]
  [LogException("exchange Azure AD token for Attain JWT")]
  public async Task<IActionResult> AzureAdToken()
  {
    if (AttainSettings.Authentication?.SingleSignOn != true || AttainSettings.Authentication.UseAdfs)
    {
      return BadRequest(new { message = "azure_ad_not_configured" });
    }
    // Because anonymous access is allowed, the request's credentials are checked here on demand
    // with the azuread scheme rather than by the authorization pipeline.
    var authResult = await HttpContext.AuthenticateAsync("azuread");
    if (!authResult.Succeeded)
    {
      return Unauthorized(new { message = "invalid_token" });
    }
    // The first non-null claim wins, in the order preferred_username, UPN, then email address, so
    // a token carrying only an email claim signs in by that address.
    var upn = authResult.Principal?.FindFirstValue("preferred_username")
              ?? authResult.Principal?.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn")
              ?? authResult.Principal?.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress");
    if (upn == null)
    {
      return Unauthorized(new { message = "no_upn" });
    }
    var context = await Core.Accounts.SignInBySsoAsync(upn);
    if (context == null)
    {
      // The rejected name is echoed back in the 401 body.
      return Unauthorized(new { message = "account_not_found", upn });
    }
    var token = AttainJwtGenerator.Generate(context);
    return Ok(new { token });
  }
}
