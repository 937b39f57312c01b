/*
 * Serves the account endpoints: the signed-in context, avatar images, username/password sign-in
 * with an MFA branch, proxy switching, Account Wizard URI and identity checks, MFA setup by QR
 * code, code check and email, password reset and change, and sync data. Sign-in and MFA
 * verification both attach the dictionary from BuildApisForContext, which holds the SharePoint
 * settings JSON and a JWT for the current account context. When MFA is on, sign-in writes a "2FA"
 * Authorization response header. The anonymous mfa endpoints read it back through ResolveMfaToken,
 * or build a token from the Bearer user's account context claim. A request without either token
 * gets 401.
 */
using Asp.Versioning;
using Attain.Api.Configuration;
using Attain.Contract;
using Attain.Contract.Exceptions;
using Attain.Contract.Models;
using Attain.Contract.Sync;
using Attain.Core;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Module.Help.Core.Services;
using Attain.Storage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http.Headers;

namespace Attain.Api.Controllers;

/// <summary>
/// Every action requires an authorized user unless it carries AllowAnonymous; with ApiVersion 7 the
/// route template resolves to api/v7/Account.
/// </summary>
[Authorize]
[ApiController]
[Route(template: "api/v{version:apiVersion}/[controller]")]
[ApiVersion("7")]
public class AccountController : AttainController
{
    /// <summary>
    /// Only Context uses the help service, to load inline and screen help alongside the account
    /// data.
    /// </summary>
    private readonly IHelpArticleService _helpService;

    /// <summary>
    /// Taken from coreDependencies once, but Current is read on each call, so every action sees the
    /// context of its own request.
    /// </summary>
    private IAccountContext AccountContext { get; set; }

    public AccountController(ExportFactory<ICoreServices> coreServices, CoreDependencies coreDependencies, IHelpArticleService helpArticleService)
        : base(coreServices, coreDependencies)
    {
        AccountContext = coreDependencies.AccountContext;

        _helpService = helpArticleService;
    }

    [HttpGet(template: "context")]
    [LogException("get the account context of the signed in user")]
    public async Task<AccountAndApiContextModel> Context()
    {
        var context = AccountContext.Current;

        // Apis is set in the initializer before CopyProperties runs on the context.
        var model = new AccountAndApiContextModel
        {
            Apis = BuildApisForContext()
        };
        model.CopyProperties(context, true);

        // Both inline-help categories are fetched in one call; screen help is fetched separately
        // as article slugs only.
        model.InlinesHelp = await _helpService.GetInlineHelpByCategoryAsync(new[] { "inline-help", "compact-inline-help" });
        model.ScreensHelp = await _helpService.GetArticleSlugsByCategoryAsync("screen-help");

        // The model is already built, so Task.FromResult followed by await just returns it.
        return await Task.FromResult(model);
    }

    [HttpGet(template: "photo/{id}")]
    [LogException("grab a photo from Microsoft Graph API")]
    public async Task<IActionResult> Photo(string id, string? ix = null, int? size = 48)
    {
        // The response is obtained before the try, so the finally block disposes it on every
        // return path after the call succeeds.
        var response = await Core.Accounts.GetAvatarAsync(id, ix, size);
        try
        {
            if (!response.IsSuccessStatusCode)
            {
                // The upstream status is passed through unchanged, so a 404 from the avatar source
                // reaches the client as 404.
                return StatusCode((int)response.StatusCode);
            }

            // When the upstream response has no Content-Type header, the bytes are served as
            // image/jpeg.
            var (content, mimeType) = (await response.Content.ReadAsByteArrayAsync(), response.Content.Headers.ContentType?.MediaType ?? "image/jpeg");
            // 86400 seconds lets clients and shared caches keep the photo for one day.
            Response.Headers.CacheControl = "public, max-age=86400";

            return File(content, mimeType);
        }
        finally
        {
            // The bytes were already read into an array, so disposing the response does not affect
            // the file result.
            response?.Dispose();
        }
    }

    [AllowAnonymous]
    [NoAttainResponse]
    [HttpPost(template: "signin")]
    [LogException("sign in user with username and password authentication")]
    public async Task<IActionResult> SignIn(SignInModel account)
    {
        try
        {
            // The MFA flag is read before sign-in and decides both whether a token is issued here
            // and which response CreateValidSignInResponse builds.
            var mfaEnabled = Core.Accounts.IsMfaEnabled();
            var (result, message) = await Core.Accounts.SignInAsync(account);

            // With MFA on, no account token is attached here; MfaVerify attaches it once the code
            // is accepted.
            if (!mfaEnabled && result != null)
            {
                result.Apis = BuildApisForContext();
            }

            return CreateValidSignInResponse(result, mfaEnabled, message);
        }
        catch (PasswordExpiredException ex)
        {
            // An expired password returns HTTP 200 with Success false and a PasswordExpired flag,
            // plus the exception's Source, Identity and CorrelationIdentifier, so the client can
            // start a password change.
            var response = new AttainResponse<object>()
            {
                Success = false,
                Result = new { PasswordExpired = true, ex.Source, ex.Identity, ex.CorrelationIdentifier },
                SiteSettings = Core.Settings.GetSiteSettings(true)
            };

            return Ok(response);
        }
    }

    [HttpGet(template: "proxies")]
    [LogException("get accessible proxy individuals")]
    public async Task<ICollection<IndItemModel>> GetAccessibleProxies(int skip = 0, int take = 50, string keyword = null)
    {
        // Paging defaults to the first 50 entries; keyword may be null.
        return await Core.Accounts.GetAccessibleProxiesAsync(skip, take, keyword);
    }

    [HttpPost(template: "proxy/{id}")]
    [LogException("set proxy to individual #{id}")]
    public async Task<string> Proxy(int id)
    {
        await Core.Accounts.SetProxyAsync(id);

        // Built after SetProxyAsync, so the token reflects whatever AccountContext.Current holds
        // at that point.
        var apis = BuildApisForContext();

        // Only the JWT is returned; the SharePoint entry is discarded.
        return apis["AccountToken"];
    }

    internal Dictionary<string, string> BuildApisForContext()
    {
        var frontendUri = new Uri($"https://{AttainSettings.Instance}.tenants.example/");
        var origin = $"{frontendUri.Scheme}://{frontendUri.Host}";

        var azureSettings = AttainSettings.Azure;

        // Missing Azure settings become empty strings, and a missing AzureAd redirect URI falls
        // back to the tenant origin.
        var sharePointSettings = new
        {
            clientId = azureSettings?.ClientId ?? "",
            tenantId = azureSettings?.TenantId ?? "",
            redirectUri = AttainSettings.Authentication?.AzureAd?.RedirectUri ?? origin
        };

        // Build account token
        var context = AccountContext.Current;
        var accountToken = AttainJwtGenerator.Generate(context);

        // Callers index the "AccountToken" key directly, so it has to stay present.
        var apis = new Dictionary<string, string>()
        {
            ["SharePointAttachments"] = JsonConvert.SerializeObject(sharePointSettings),
            ["AccountToken"] = accountToken
        };
        return apis;
    }

    /// <summary>
    /// Decision tree. Account plus MFA off gives success with features and settings. Account plus
    /// MFA on gives "require2fa" when RequiredUpdate is false and "requireapp" when it is true. No
    /// account and a message starting with the AADSTS50076 prefix gives "requiresso" with the
    /// prefix stripped. Anything else fails with the message or "User authentication failed.".
    /// </summary>
    private IActionResult CreateValidSignInResponse(AccountModel? result, bool mfaEnabled, string? message)
    {
        var response = result != null
          ? mfaEnabled == false
            ? new AttainResponse<AccountModel>()
            {
                Success = true,
                Result = result,
                Features = Core.Licenses.GetFeaturesForCurrentAccount(),
                AccountSettings = Core.Accounts.GetSettings(),
                SiteSettings = Core.Settings.GetSiteSettings(true)
            }
            : result.RequiredUpdate == false
            ? new AttainResponse<AccountModel>()
            {
                Success = false,
                Result = null,
                Exceptions = new MfaRequiredException("Multi-factor authentication is required.")
                {
                    CodeByEmailEnabled = Core.Settings.GetSetting<bool>(x => x.AuthMfaEmailEnabled),
                    ConfigureAppRequired = result.RequiredUpdate,
                    Source = "require2fa"
                }.AsException().ToList()
            }
            : new AttainResponse<AccountModel>()
            {
                Success = false,
                Result = null,
                Exceptions = new MfaRequiredException("Multi-factor authenticator app setup is required.")
                {
                    CodeByEmailEnabled = Core.Settings.GetSetting<bool>(x => x.AuthMfaEmailEnabled),
                    ConfigureAppRequired = result.RequiredUpdate,
                    Source = "requireapp"
                }.AsException().ToList()
            }
          : message?.StartsWith("AADSTS50076: ") == true
            ? new AttainResponse<AccountModel>()
            {
                Success = false,
                Result = null,
                Exceptions = new Exception(message.Replace("AADSTS50076: ", "")) {
                    Source = "requiresso"
                }.ToList()
            }
          : new AttainResponse<AccountModel>()
            {
                Success = false,
                Exceptions = new Exception(message ?? "User authentication failed.").ToList()
            };

        // Ok only wraps the response; serialization happens later, so the changes to result below
        // still appear in the success payload, which holds the same object.
        var ok = Ok(response);

        // The MFA branch above read RequiredUpdate as returned by sign-in; here it is overwritten
        // with the AppRequiredUpdate setting, after that decision.
        if (result != null)
        {
            result.SiteGUID = AttainSettings.SiteGuid;
            result.RequiredVersion = Core.Settings.GetSetting<string>(x => x.AppRequiredVersion);
            result.RequiredUpdate = Core.Settings.GetSetting<bool>(x => x.AppRequiredUpdate);

            if (mfaEnabled)
            {
                // ResolveMfaToken reads this "2FA {identity}" value back on later mfa requests.
                Response.Headers.Append(HeaderNames.Authorization, "2FA " + result.Identity);
            }
        }

        return ok;
    }

    [AllowAnonymous]
    [NoAttainResponse]
    [HttpPost(template: "uri")]
    [HttpGet(template: "uri")]
    [LogException("validate URI in the Account Wizard")]
    public async Task<UriResponseModel> Uri(DeviceSignInModel device)
    {
        // The encoded URL of this request is passed in for validation alongside the device model.
        var identity = await Core.Accounts.ValidateUriAsync(device, new Uri(Request.GetEncodedUrl()));

        // The validated identity goes back to the client under the AWA scheme for the next wizard
        // step.
        Response.Headers.Append(HeaderNames.Authorization, $"AWA {identity}");

        // Without single sign-on, SsoUrl is an empty string, not null.
        var ssoUrl = AttainSettings.Authentication?.SingleSignOn == true
            ? await FederationDataProvider.BuildFederationUriAsync(identity, AttainSettings)
            : string.Empty;

        var response = new UriResponseModel
        {
            SsoUrl = ssoUrl,
            SupportEmail = Core.Settings.GetSetting<string>(x => x.PerformanceAlertEmail)?.Replace(" ", "").Split(',').FirstOrDefault(),
            SignInWelcomeParagraphs = new[] {
              Core.Settings.GetSetting<string>(x => x.LoginWelcomeParagraph1),
              Core.Settings.GetSetting<string>(x => x.LoginWelcomeParagraph2)
            }
        };

        return response;
    }

    [AllowAnonymous]
    [NoAttainResponse]
    [HttpGet(template: "signinconfig")]
    [LogException("get sign-in screen configuration")]
    public IActionResult SignInConfig()
    {
        // The special-character set is fixed in code, while complexity and minimum length come
        // from settings.
        var config = new SignInConfigModel
        {
            PasswordPolicy = new()
            {
                EnforceComplexity = Core.Settings.GetSetting<bool>(x => x.AccEnforcePasswordComplexity),
                MinLength = Core.Settings.GetSetting<int>(x => x.AccMinPasswordLength),
                SpecialCharacters = "!@#$%^&*?_~-£()"
            },
            WelcomeParagraphs = new[] {
              Core.Settings.GetSetting<string>(x => x.LoginWelcomeParagraph1),
              Core.Settings.GetSetting<string>(x => x.LoginWelcomeParagraph2)
            },
            SupportEmail = Core.Settings.GetSetting<string>(x => x.PerformanceAlertEmail)?.Replace(" ", "").Split(',').FirstOrDefault()
        };

        return Ok(new AttainResponse<SignInConfigModel>()
        {
            Success = true,
            Result = config
        });
    }

    [AllowAnonymous]
    [NoAttainResponse]
    [HttpPost(template: "identity")]
    [LogException("validate the identity in Account Wizard")]
    public async Task<IActionResult> Identity(IdentityValidationModel identity)
    {
        try
        {
            var authHeader = Request.Headers.Authorization;
            // If the Authorization header does not parse, a null access token is passed to
            // validation.
            var accessToken = AuthenticationHeaderValue.TryParse(authHeader, out var header) ? header.Parameter : null;

            var validated = await Core.Accounts.ValidateIdentityAsync(identity, accessToken);

            // The access token is echoed back under the AWA scheme, not the validation result.
            Response.Headers.Append(HeaderNames.Authorization, $"AWA {accessToken}");

            return Ok();
        }
        catch (AttainCustomerDataSyncException ex)
        {
            // Sync failures return HTTP 200 with Success false and a validation error whose Source
            // is "Identity".
            var response = new AttainResponse<bool>
            {
                Success = false,
                ValidationErrors = new List<ValidationErrorModel> {
                  new() { Source = "Identity", Message = ex.Message }
                }
            };

            return Ok(response);
        }
    }

    [AllowAnonymous]
    [NoAttainResponse]
    [HttpGet(template: "mfa/qrcode")]
    [LogException("generate MFA QR code PNG for setup")]
    public IActionResult MfaQrCode()
    {
        var token = ResolveMfaToken();
        if (string.IsNullOrEmpty(token))
        {
            return Unauthorized();
        }

        // The resolved token selects whose QR code is drawn, served as raw PNG bytes.
        var bytes = Core.Accounts.GetMfaQrCodeBytes(token);

        return File(bytes, "image/png");
    }

    [AllowAnonymous]
    [NoAttainResponse]
    [HttpGet(template: "mfa/qrcode64")]
    [LogException("generate MFA QR code for setup")]
    public IActionResult MfaQrCode64()
    {
        var token = ResolveMfaToken();
        if (string.IsNullOrEmpty(token))
        {
            return Unauthorized();
        }

        // Same QR code as mfa/qrcode, returned as a JSON object with an Image property, not as a
        // file.
        var image = Core.Accounts.GetMfaQrCode64(token);

        return Ok(new { Image = image });
    }

    [AllowAnonymous]
    [NoAttainResponse]
    [HttpPost(template: "mfa/verify")]
    [LogException("verify MFA setup code")]
    public IActionResult MfaVerify([FromQuery] string? code)
    {
        var token = ResolveMfaToken();
        if (string.IsNullOrEmpty(token))
        {
            return Unauthorized();
        }

        var account = Core.Accounts.VerifyMfaCode(token, code);

        // A null account means the code was rejected; the result is still HTTP 200 with Success
        // false.
        if (account == null)
        {
            return Ok(new AttainResponse<AccountModel>
            {
                Success = false,
                Exceptions = new Exception("Invalid authentication code. Please try again.").ToList()
            });
        }

        // The account token is only issued after a successful code check, completing the sign-in
        // deferred by SignIn.
        account.Apis = BuildApisForContext();

        // Return the full authenticated session payload (Features, AccountSettings, SiteSettings),
        // identical to what the normal sign-in flow returns when MFA is not required.
        return Ok(new AttainResponse<AccountModel>
        {
            Success = true,
            Result = account,
            Features = Core.Licenses.GetFeaturesForCurrentAccount(),
            AccountSettings = Core.Accounts.GetSettings(),
            SiteSettings = Core.Settings.GetSiteSettings(true)
        });
    }

    [AllowAnonymous]
    [NoAttainResponse]
    [HttpGet(template: "mfa/amail")]
    [LogException("send MFA authentication code email")]
    public IActionResult MfaAmail()
    {
        var token = ResolveMfaToken();
        if (string.IsNullOrEmpty(token))
        {
            return Unauthorized();
        }

        // When email codes are disabled, nothing is sent and the client gets Success false.
        if (!Core.Accounts.IsMfaEmailEnabled()) {
            return Ok(new AttainResponse<object> {
                Success = false,
                Exceptions = new Exception("Email authentication code is disabled.").ToList()
            });
        }

        var ipAddress = HttpContext.Connection.RemoteIpAddress?.ToString() ?? "0.0.0.0";
        Core.Accounts.SendMfaAuthCodeEmail(token, ipAddress);

        return NoContent();
    }

    // MFA setup endpoints accept token via 2FA Authorization header (no account context for anonymous access)
    // OR via Bearer token from the authenticated user's own account (when user is signed in with MFA required)
    private string? ResolveMfaToken()
    {
        // A missing header yields an empty string, and both scheme prefixes are compared
        // case-insensitively.
        var authHeader = Request.Headers.Authorization.ToString();
        if (authHeader.StartsWith("2FA ", StringComparison.OrdinalIgnoreCase))
        {
            // The prefix is cut and whitespace trimmed, so "2FA  abc " yields "abc"; an empty
            // remainder makes callers return 401.
            return authHeader["2FA ".Length..].Trim();
        }

        if (authHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            // For Bearer requests, the token comes from the account context JSON claim; the Bearer
            // string itself is not used.
            var accountContextJson = User.FindFirst("AttainAccountContext")?.Value;
            if (!string.IsNullOrEmpty(accountContextJson))
            {
                var ctx = JsonConvert.DeserializeObject<AccountContextModel>(accountContextJson);
                // An id of zero or below, or JSON that deserializes to null, gives no token.
                if (ctx != null && ctx.Id > 0)
                {
                    return Core.Accounts.BuildMfaToken(ctx.Id);
                }
            }
        }

        // Any other scheme or a missing header ends here, so the mfa endpoints answer 401.
        return null;
    }

    [HttpGet(template: "mfa/vmail")]
    [LogException("send MFA verification code email")]
    public IActionResult MfaVmail()
    {
        var context = AccountContext.Current;
        // During a proxy session the email goes to the signed-in non-proxy account, falling back
        // to the context id when that is null.
        var accountId = !context.IsProxy ? context.Id : context.NonProxyAccount?.Id ?? context.Id;
        Core.Accounts.SendMfaVerificationCodeEmail(accountId);

        return NoContent();
    }

    [AllowAnonymous]
    [NoAttainResponse]
    [HttpPost(template: "reset")]
    [LogException("to generate/send a password reset email for '{email}'")]
    public async Task<IActionResult> Reset(string email)
    {
        // The reset item feeds the PasswordResetRequested event, and rules are checked for that
        // event id, which is also returned to the caller.
        var resetPassword = await Core.Accounts.CreatePasswordResetItem(email);

        var eventId = await Core.Events.PasswordResetRequestedAsync(resetPassword);
        await Core.Rules.CheckEventAsync(eventId);

        var response = new AttainResponse<object>
        {
            Success = true,
            Result = new { eventId }
        };

        return Ok(response);
    }

    [AllowAnonymous]
    [NoAttainResponse]
    [HttpPost(template: "access")]
    [LogException("to change the account password for '{model.Guid}' request")]
    public async Task<IActionResult> Access(AccountNewPasswordModel model)
    {
        // The event is raised only after ChangePassword completes; an exception there stops it
        // before any event or rule check.
        var passwordResetItem = await Core.Accounts.ChangePassword(model);
        var eventId = await Core.Events.PasswordChangeCompleteAsync(passwordResetItem);

        await Core.Rules.CheckEventAsync(eventId);

        return NoContent();
    }

    [HttpPost(template: "synchronize")]
    [LogException("get account synchronization data")]
    public async Task<ActionResult<AccountSyncModel>> Synchronize(SyncModel sync, CancellationToken cancellationToken)
    {
        // Filter options and reference data are loaded with the request's cancellation token; the
        // Achievements list filter options are not.
        var result = new AccountSyncModel
        {
            SyncFilter = await Core.Synchronization.GetAllFilterOptionsAsync(sync, cancellationToken),
            FilterOptions = Core.Filters.GetFilterOptions("Achievements", "list"),
            ReferenceData = await Core.Synchronization.GetReferenceDataAsync(sync, cancellationToken)
        };

        // Favorites and range points are loaded once, before the loop, and reused for every
        // favorite entry.
        var favorites = await Core.Filters.GetFavoritesAll();
        var rangePoints = Core.Filters.GetRangePoints();

        if (result.ReferenceData?.FilterFavorites2 is not null)
        {
            // Deleted entries are skipped. An entry is only changed when a stored favorite with
            // the same Id exists and it has a model, which then gets the "list" view name and the
            // serialized filter.
            foreach (var favRefData in result.ReferenceData.FilterFavorites2.Where(x => x.SyncDataMode != SyncMode.Delete))
            {
                var favorite = favorites.FirstOrDefault(x => x.Id == favRefData.Id);
                if (favorite != null && favRefData.Model != null)
                {
                    var filter = favorite.ToFilterModel(rangePoints);

                    favRefData.Model.ActionViewName = "list";
                    favRefData.Model.ActionViewSerializedData = JsonConvert.SerializeObject(filter);
                }
            }
        }

        return result;
    }
}
