/*
 * Registers the API's authentication and authorization. A default JWT bearer scheme accepts tokens
 * signed with the key from IJwtKeyProvider. When it challenges a request, it answers with a 401
 * JSON body that tells the client which login strategy to use. When single sign-on is on, one of
 * two schemes is added. The "azuread" bearer scheme checks tokens against keys fetched from the
 * tenant's discovery endpoints. The WS-Federation "adfs" scheme maps the signed-in UPN to an
 * account, mints an Attain JWT and redirects with it to the web app or to an allowlisted mobile
 * callback. Last, a default policy that needs the account-context claim and an admin role policy
 * are added.
 */
using Attain.Contract;
using Attain.Core.Contract;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authentication.WsFederation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;
using static Microsoft.AspNetCore.Http.StatusCodes;

namespace Attain.Api.Configuration;

public static class AttainAuthServiceCollectionExtensions
{
    public static IServiceCollection AddAttainAuth(this IServiceCollection services, AttainSettings settings)
    {
        // The unnamed JWT bearer scheme is the default for authenticating and challenging
        // requests; the SSO schemes added below are not defaults.
        var authBuilder = services.AddAuthentication(options =>
        {
            options.DefaultAuthenticateScheme = JwtBearerDefaults.AuthenticationScheme;
            options.DefaultChallengeScheme = JwtBearerDefaults.AuthenticationScheme;
        })
        .AddJwtBearer(options =>
        {
            // Issuer and audience go unchecked, so a token passes when it is unexpired and signed
            // by the provider's single current key; a token signed by any other key fails.
            options.TokenValidationParameters = new TokenValidationParameters
            {
                ValidateIssuer = false,
                ValidateAudience = false,
                ValidateLifetime = true,
                ValidateIssuerSigningKey = true,
                IssuerSigningKeyResolver = (token, securityToken, kid, parameters) =>
                [
                    Sfx.Resolve<IJwtKeyProvider>().Current
                ]
            };
            options.Events = new JwtBearerEvents
            {
                OnMessageReceived = context =>
                {
                    // The query string is read only when no token came from the Authorization
                    // header, and only for help image or attachment paths. For example, GET
                    // /api/help/x/image/7?access_token=abc uses abc, while other paths ignore
                    // access_token.
                    if (string.IsNullOrEmpty(context.Token))
                    {
                        var path = context.HttpContext.Request.Path;
                        if (path.HasValue && path.StartsWithSegments("/api/help", StringComparison.OrdinalIgnoreCase))
                        {
                            if (path.Value.Contains("/image/", StringComparison.OrdinalIgnoreCase)
                                || path.Value.Contains("/attachment/", StringComparison.OrdinalIgnoreCase))
                            {
                                var qToken = context.Request.Query["access_token"].FirstOrDefault();
                                if (!string.IsNullOrEmpty(qToken))
                                    context.Token = qToken;
                            }
                        }
                    }
                    return Task.CompletedTask;
                },
                OnChallenge = async context =>
                {
                    // HandleResponse stops the handler's default challenge, so the response
                    // carries only the status and the JSON written here.
                    context.HandleResponse();
                    var authConfig = ResolveAuthConfig(settings, context.HttpContext);
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    context.Response.ContentType = "application/json";
                    // The body is whatever ResolveAuthConfig returns, for example
                    // {"strategy":"sql"} when single sign-on is off.
                    var json = System.Text.Json.JsonSerializer.Serialize(authConfig);
                    await context.Response.WriteAsync(json);
                }
            };
        });

        // A null Authentication or SingleSignOn counts as off; UseAdfs then chooses between the
        // Azure AD bearer scheme and WS-Federation.
        if (settings.Authentication?.SingleSignOn == true)
        {
            if (!settings.Authentication.UseAdfs)
            {
                var azureAd = settings.Authentication.AzureAd!;
                var tokenHandler = new JwtSecurityTokenHandler();
                var validIssuer = $"{azureAd?.LoginBaseUrl}{azureAd?.TenantId}/";

                authBuilder.AddJwtBearer("azuread", options =>
                {
                    options.Authority = azureAd?.Authority;
                    options.Audience = azureAd?.ClientId;
                    options.RequireHttpsMetadata = !IsLoopback(azureAd?.Authority);
                    options.UseSecurityTokenValidators = true;

                    options.TokenValidationParameters = new TokenValidationParameters
                    {
                        ValidateLifetime = true,
                        ValidateIssuer = true,
                        ValidIssuer = validIssuer,
                        ValidIssuers =
                        [
                            validIssuer,
                            $"https://sts.windows.net/{azureAd?.TenantId}/",
                        ],
                        SignatureValidator = (string token, TokenValidationParameters parameters) =>
                        {
                            // The token is parsed without validation just to read its kid header,
                            // signature algorithm and raw parts; the signature is verified below
                            // against keys fetched on every call.
                            var jwt = tokenHandler.ReadJwtToken(token);

                            var header = jwt.Header;
                            var keyId = header.Kid;

                            // Both the v1 and v2 key sets are downloaded for each token, and a
                            // throw from either GetJwks call aborts validation.
                            var jwrV1 = GetJwks(parameters.ValidIssuer!, "1.0");
                            var jwrV2 = GetJwks(parameters.ValidIssuer!, "2.0");

                            // JsonWebKey defines no equality, so Union compares references and
                            // keeps both copies of a key listed in both sets; FirstOrDefault then
                            // picks the v1 copy.
                            var jwks = jwrV1.Keys.Union(jwrV2.Keys).ToList();

                            var jwk = jwks.FirstOrDefault(k => k.Kid == keyId);
                            if (jwk == null) throw new AuthenticationFailureException("Authentication failed. Unable to identify the Kid found in the Single-Sign On token.");

                            RSAParameters rsaParams = new RSAParameters
                            {
                                Modulus = Base64UrlEncoder.DecodeBytes(jwk.N),
                                Exponent = Base64UrlEncoder.DecodeBytes(jwk.E)
                            };

                            // The RSA public key is built only from the JWK's base64url-decoded
                            // modulus and exponent.
                            using var rsa = RSA.Create(rsaParams);
                            rsa.ImportParameters(rsaParams);
                            var key = new RsaSecurityKey(rsa) { KeyId = keyId };

                            // Provider caching is off because the RSA object is disposed when this
                            // delegate returns, and a cached provider would keep a reference to
                            // that disposed key.
                            var crypto = new CryptoProviderFactory { CacheSignatureProviders = false };
                            using var signatureProvider = crypto.CreateForVerifying(key, jwt.SignatureAlgorithm);
                            // As JWS defines it, the signed bytes are the ASCII text of the
                            // encoded header, a dot and the encoded payload, checked against the
                            // base64url-decoded signature.
                            var signingInput = Encoding.ASCII.GetBytes(jwt.EncodedHeader + "." + jwt.EncodedPayload);
                            var signatureBytes = Base64UrlEncoder.DecodeBytes(jwt.RawSignature);
                            var isValid = signatureProvider.Verify(signingInput, signatureBytes);
                            if (!isValid) throw new SecurityTokenInvalidSignatureException("Authentication failed. The Single-Sign On token signature could not be verified.");

                            // A verified token gets an attain_valid header entry and is then
                            // handed back to the handler as the validated token.
                            jwt.Header.Add("attain_valid", isValid);

                            return jwt;
                        },
                        ValidateAudience = true,
                        ValidAudience = azureAd?.ClientId,
                        AudienceValidator = (audiences, token, parameters) =>
                        {
                            // Audiences are compared after trimming trailing slashes and
                            // lower-casing, so ClientId "ABC/" matches a token audience "abc".
                            // Only the token's first audience is checked, a token with no audience
                            // is rejected, and the fixed second value is also accepted.
                            string[] validAudiences =
                            [
                                parameters.ValidAudience?.TrimEnd('/').ToLower()!,
                                "00000003-0000-0000-c000-000000000000",
                            ];
                            var tokenAudience = audiences.FirstOrDefault()?.TrimEnd('/').ToLower();
                            return tokenAudience != null && validAudiences.Contains(tokenAudience);
                        },
                    };
                });
            }
            else
            {
                var adfs = settings.Authentication.Adfs;

                // Tickets would sign into the "adfs-temp" cookie scheme, but OnTicketReceived
                // calls HandleResponse, which skips that sign-in and keeps the redirect set there.
                authBuilder.AddCookie("adfs-temp")
                .AddWsFederation("adfs", options =>
                {
                    options.MetadataAddress = adfs?.MetadataUrl;
                    options.Wtrealm = adfs?.Realm;
                    options.RequireHttpsMetadata = !IsLoopback(adfs?.MetadataUrl);

                    if (!string.IsNullOrEmpty(adfs?.ReplyUrl))
                        options.Wreply = adfs.ReplyUrl;

                    options.SignInScheme = "adfs-temp";
                    // CallbackPath "/" makes the root path the sign-in response endpoint;
                    // SkipUnrecognizedRequests lets requests there that carry no WS-Federation
                    // sign-in message continue down the pipeline.
                    options.CallbackPath = "/";
                    options.SkipUnrecognizedRequests = true;
                    // Signing keys are read from the metadata when these options are built, and
                    // issuer checking is off; metadata that can't be fetched or parsed gives an
                    // empty key list here.
                    options.TokenValidationParameters = new Microsoft.IdentityModel.Tokens.TokenValidationParameters
                    {
                        ValidateIssuer = false,
                        IssuerSigningKeys = GetAdfsSigningKeys(adfs?.MetadataUrl),
                    };

                    options.Events = new WsFederationEvents
                    {
                        OnTicketReceived = async (context) =>
                        {
                            // The UPN is the first claim found, in this order, among the UPN,
                            // e-mail, Windows account name and name claims; null means none of
                            // them was present.
                            var upn = context.Principal?.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn")
                                ?? context.Principal?.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress")
                                ?? context.Principal?.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn")
                                ?? context.Principal?.FindFirstValue("http://schemas.xmlsoap.org/claims/UPN")
                                ?? context.Principal?.FindFirstValue("http://schemas.microsoft.com/ws/2008/06/identity/claims/windowsaccountname")
                                ?? context.Principal?.FindFirstValue("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name");

                            context.HandleResponse();

                            // returnTo is a named key resolved against AttainSettings.Authentication.MobileCallbackUris.
                            // Unknown keys are rejected to prevent open-redirect attacks.
                            string? returnTo = null;
                            // returnTo is read from the ticket's authentication properties; when
                            // it is absent or empty, mobileCallbackUri stays null and every
                            // redirect below goes to the web app.
                            context.Properties?.Items.TryGetValue("returnTo", out returnTo);

                            // Resolve returnTo name → callback URI via the settings-backed allowlist.
                            string? mobileCallbackUri = null;
                            if (!string.IsNullOrEmpty(returnTo))
                            {
                                var callbackUris = settings.Authentication?.MobileCallbackUris;
                                if (callbackUris == null
                                    || !callbackUris.TryGetValue(returnTo, out mobileCallbackUri)
                                    || string.IsNullOrWhiteSpace(mobileCallbackUri)
                                    || !Uri.TryCreate(mobileCallbackUri, UriKind.Absolute, out _))
                                {
                                    var logFactory = context.HttpContext.RequestServices.GetRequiredService<ILoggerFactory>();
                                    var logger = logFactory.CreateLogger("Attain.Api.Configuration.AttainAuth");
                                    logger.LogWarning(
                                        "Rejected returnTo key '{ReturnToKey}' in OnTicketReceived: not present in MobileCallbackUris " +
                                        "(source=OnTicketReceived, clientIp={ClientIp})",
                                        returnTo, context.HttpContext.Connection.RemoteIpAddress?.ToString() ?? "unknown");
                                    // A refused key always lands on the web error page, never on
                                    // any callback.
                                    context.Response.Redirect("/#sso?error=invalid_return_to");
                                    return;
                                }
                            }

                            // The returnTo check runs first, so the error redirects from here on
                            // can go to the resolved mobile callback.
                            if (upn == null)
                            {
                                context.Response.Redirect(BuildSsoRedirect(mobileCallbackUri, "/", "error", "no_upn"));
                                return;
                            }

                            var coreServices = context.HttpContext.RequestServices.GetRequiredService<ExportFactory<ICoreServices>>();
                            // SignInBySsoAsync looks up the account for the UPN; a null result
                            // means no match, which the error redirect reports with the UPN
                            // appended.
                            var user = await coreServices.Value.Accounts.SignInBySsoAsync(upn);
                            if (user == null)
                            {
                                context.Response.Redirect(BuildSsoRedirect(mobileCallbackUri, "/", "error", "account_not_found", ("upn", upn)));
                                return;
                            }

                            var token = AttainJwtGenerator.Generate(user);

                            context.Response.Redirect(BuildSsoRedirect(mobileCallbackUri, "/", "adfs_token", token));
                        }
                    };
                });
            }
        }

        services.AddAuthorization(options =>
        {
            // Endpoints without their own policy need an authenticated user with Name and
            // AttainAccountContext claims, plus whatever RequireAttainAuthenticationContext adds;
            // the authorization handler deserializes the account-context claim.
            options.DefaultPolicy = new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .RequireClaim(ClaimTypes.Name)
                .RequireClaim("AttainAccountContext")
                .RequireAttainAuthenticationContext()
                .Build();

            options.AddPolicy("AdminOnly", policy =>
                policy.RequireRole("Admin"));
        });

        return services;
    }

    /// <summary>
    /// Whether the address names this machine (a local stand-in), whose metadata may then be read over plain HTTP.
    /// </summary>
    internal static bool IsLoopback(string? address) => Uri.TryCreate(address, UriKind.Absolute, out var uri) && uri.IsLoopback;

    internal static JwksResponse GetJwks(string baseAddress, string? version = "2.0")
    {
        using var httpClient = new HttpClient();
        httpClient.BaseAddress = new Uri(baseAddress);
        httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("attain-web", "7.5.1021"));
        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

        string requestUrl = version?.Equals("1.0") == true
            ? "discovery/keys"
            : $"discovery/v{version ?? "2.0"}/keys";

        // The call blocks until the response arrives; a non-success status, or a body with no keys
        // list, throws AuthenticationFailureException.
        var response = httpClient.GetAsync(requestUrl).Result;
        var responseString = response.Content.ReadAsStringAsync().Result;
        var jwks = response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<JwksResponse>(responseString) : null;
        if (jwks?.Keys == null) throw new AuthenticationFailureException("Authentication failed. Unable to retrieve the Single-Sign On signing keys.");

        return jwks!;
    }

    // Fetches ADFS SAML metadata, extracts signing certificates, and returns X509SecurityKey entries.
    private static IEnumerable<SecurityKey> GetAdfsSigningKeys(string? metadataUrl)
    {
        // A null address gives no keys and sends no request.
        if (metadataUrl == null) return [];
        try
        {
            using var http = new HttpClient();
            var xml = http.GetStringAsync(metadataUrl).GetAwaiter().GetResult();
            var doc = XDocument.Parse(xml);
            XNamespace md = "urn:oasis:names:tc:SAML:2.0:metadata";
            XNamespace dsNs = "http://www.w3.org/2000/09/xmldsig#";

            // Certificates come from KeyDescriptor elements whose use is anything but encryption,
            // including those with no use attribute; line breaks and spaces are removed before
            // base64 decoding.
            return doc.Descendants(md + "KeyDescriptor")
                .Where(kd => (string?)kd.Attribute("use") != "encryption")
                .SelectMany(kd => kd.Descendants(dsNs + "X509Certificate"))
                .Select(e => e.Value.Replace("\r\n", "").Replace("\n", "").Replace(" ", "").Trim())
                .Select(certData => (SecurityKey)new X509SecurityKey(
                    new System.Security.Cryptography.X509Certificates.X509Certificate2(
                        Convert.FromBase64String(certData))))
                .ToList();
        }
        catch
        {
            // Any failure in fetching, parsing or decoding gives an empty key list, including
            // failures raised while ToList runs the query inside the try.
            return [];
        }
    }

    /// <summary>
    /// Resolves the client-library auth config for the 401 response body.
    /// Returns a typed anonymous object — serialised by the caller.
    /// </summary>
    private static object ResolveAuthConfig(AttainSettings settings, HttpContext httpContext)
    {
        // The strategy is "sql" unless single sign-on is on, "adfs" when ADFS is used, and
        // otherwise Azure AD client details.
        if (settings.Authentication?.SingleSignOn != true)
            return new { strategy = "sql" };

        if (settings.Authentication.UseAdfs)
            return new { strategy = "adfs" };

        var uri = new Uri($"https://{settings.Instance}.portal.example/");
        var spaBase = $"{uri.Scheme}://{uri.Host}/";

        return new
        {
            strategy = "azure-ad",
            clientId = settings.Authentication.AzureAd?.ClientId,
            tenantId = settings.Authentication.AzureAd?.TenantId,
            spaBase,
        };
    }

    /// <summary>
    /// Builds the SSO redirect target URL. When a mobile callback URI is given,
    /// redirects to mobileCallbackUri?k=v (or &amp;k=v if it already has a query).
    /// Otherwise redirects to ssoBase#sso?k=v.
    /// </summary>
    private static string BuildSsoRedirect(string? mobileCallbackUri, string ssoBase, string key, string value, params (string k, string v)[] additional)
    {
        // Keys and values are percent-escaped. For example, ("error","account_not_found") plus
        // ("upn","a b@x") gives error=account_not_found&upn=a%20b%40x.
        var qs = $"{Uri.EscapeDataString(key)}={Uri.EscapeDataString(value)}";
        foreach (var (k, v) in additional)
            qs += $"&{Uri.EscapeDataString(k)}={Uri.EscapeDataString(v)}";

        if (!string.IsNullOrEmpty(mobileCallbackUri))
        {
            var separator = mobileCallbackUri.Contains('?') ? '&' : '?';
            return $"{mobileCallbackUri}{separator}{qs}";
        }

        return $"{ssoBase}#sso?{qs}";
    }
}
