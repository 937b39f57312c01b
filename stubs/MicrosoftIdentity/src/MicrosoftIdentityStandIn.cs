// Stands in for the Microsoft identity platform, Azure AD and an ADFS server, beside Microsoft Graph
// (MicrosoftIdentityStandIn.Graph.cs). One RSA key, made at start, signs every token; its public half is served as the
// Azure AD signing keys (JWKS, OpenID configuration) and, in a self-signed certificate, in the ADFS WS-Federation
// metadata, so that the program checks real signatures.
//   identity: POST {tenant}/oauth2/v2.0/token: client_credentials (an app token for Graph) or password (a user token
//             for the user name given, its audience the client id), both JWTs issued by {address}{tenant}/;
//   Azure AD: GET {tenant}/discovery/keys, {tenant}/discovery/v2.0/keys, {tenant}/v2.0/.well-known/openid-configuration;
//   ADFS:     GET FederationMetadata/2007-06/FederationMetadata.xml; GET adfs/ls/?wa=wsignin1.0&wtrealm=..&wreply=..&wctx=..
//             shows a form for the user name; POST adfs/ls/ answers the form that posts a signed SAML 2.0 token for that
//             user (upn and name claims, audience the realm) to wreply, as ADFS does.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Microsoft.IdentityModel.Tokens.Saml2;

namespace Attain.Stubs.MicrosoftIdentity;

public partial class MicrosoftIdentityStandIn
{
    private readonly RSA _key = RSA.Create(2048);
    private readonly string _keyId = Guid.NewGuid().ToString("N");
    private readonly X509Certificate2 _certificate;
    private readonly HttpClient _notifier;

    /// <summary>The app tokens issued, with the tenant each was issued for; Graph answers only these.</summary>
    private readonly ConcurrentDictionary<string, string> _appTokens = new();

    private MicrosoftIdentityStandIn(HttpMessageHandler notifications)
    {
        var request = new CertificateRequest("CN=ADFS Signing - stand-in", _key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        _certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        _notifier = notifications is null ? new HttpClient() : new HttpClient(notifications);
    }

    /// <summary>
    /// Starts the stand-in on 127.0.0.1:<paramref name="port"/> (0: a free port; see <see cref="Address"/>). Graph change
    /// notifications go out through <paramref name="notifications"/> when given (a test server's handler), else over HTTP.
    /// </summary>
    public static async Task<WebApplication> StartAsync(int port, HttpMessageHandler notifications = null)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();
        var standIn = new MicrosoftIdentityStandIn(notifications);

        app.MapPost("/{tenant}/oauth2/v2.0/token", standIn.TokenAsync);
        app.MapGet("/{tenant}/discovery/keys", standIn.Keys);
        app.MapGet("/{tenant}/discovery/v2.0/keys", standIn.Keys);
        app.MapGet("/{tenant}/v2.0/.well-known/openid-configuration", standIn.OpenIdConfiguration);
        app.MapGet("/FederationMetadata/2007-06/FederationMetadata.xml", (Delegate)standIn.FederationMetadata);
        app.MapGet("/adfs/ls/", (Delegate)SignInForm);
        app.MapPost("/adfs/ls/", (Delegate)standIn.SignInAsync);
        standIn.MapGraph(app);

        await app.StartAsync();
        return app;
    }

    /// <summary>The address the started stand-in listens on, e.g. http://127.0.0.1:41234/ .</summary>
    public static string Address(WebApplication app) =>
        app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/') + "/";

    private static string BaseOf(HttpRequest request) => $"{request.Scheme}://{request.Host}/";

    private static IResult Error(int status, string code, string message) =>
        Results.Json(new JsonObject { ["error"] = code, ["error_description"] = message }, statusCode: status);

    private async Task<IResult> TokenAsync(HttpContext context, string tenant)
    {
        var form = await context.Request.ReadFormAsync();
        string clientId = form["client_id"], grant = form["grant_type"];
        // The secret is only checked for being present, and the password grant checks no secret
        // and no password; Azure AD verifies both.
        if (string.IsNullOrEmpty(clientId) || (string.IsNullOrEmpty(form["client_secret"]) && grant == "client_credentials"))
            return Error(401, "invalid_client", "The client id and secret are required.");

        var now = DateTimeOffset.UtcNow;
        var claims = new JsonObject
        {
            ["iss"] = $"{BaseOf(context.Request)}{tenant}/",
            ["tid"] = tenant,
            ["iat"] = now.ToUnixTimeSeconds(),
            ["nbf"] = now.ToUnixTimeSeconds(),
            ["exp"] = now.AddHours(1).ToUnixTimeSeconds(),
        };
        if (grant == "client_credentials")
        {
            // An app token's audience is always Graph, whatever scope was asked for; Azure AD
            // issues it for the resource named in the required scope parameter.
            claims["aud"] = "https://graph.microsoft.com";
            claims["appid"] = clientId;
            claims["sub"] = clientId;
        }
        else if (grant == "password" && !string.IsNullOrEmpty(form["username"]))
        {
            string user = form["username"];
            claims["aud"] = clientId;
            claims["sub"] = user;
            claims["preferred_username"] = user;
            claims["upn"] = user;
            claims["name"] = user;
        }
        else
            return Error(400, "unsupported_grant_type", "Only client_credentials, and password with a user name, are served.");

        var token = Jwt(claims);
        if (grant == "client_credentials")
            _appTokens[token] = tenant;
        return Results.Json(new JsonObject { ["token_type"] = "Bearer", ["expires_in"] = 3599, ["access_token"] = token });
    }

    /// <summary>A JWT of the claims, signed RS256 with the stand-in's key.</summary>
    private string Jwt(JsonObject claims)
    {
        var header = new JsonObject { ["typ"] = "JWT", ["alg"] = "RS256", ["kid"] = _keyId };
        var input = Base64UrlEncoder.Encode(header.ToJsonString()) + "." + Base64UrlEncoder.Encode(claims.ToJsonString());
        var signature = _key.SignData(Encoding.ASCII.GetBytes(input), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return input + "." + Base64UrlEncoder.Encode(signature);
    }

    private IResult Keys()
    {
        // A single key is served for the process's life; Azure AD lists several signing keys and
        // rotates them.
        var parameters = _key.ExportParameters(false);
        var key = new JsonObject
        {
            ["kty"] = "RSA",
            ["use"] = "sig",
            ["kid"] = _keyId,
            ["n"] = Base64UrlEncoder.Encode(parameters.Modulus),
            ["e"] = Base64UrlEncoder.Encode(parameters.Exponent),
            ["x5c"] = new JsonArray(Convert.ToBase64String(_certificate.RawData)),
        };
        return Results.Json(new JsonObject { ["keys"] = new JsonArray(key) });
    }

    private IResult OpenIdConfiguration(HttpRequest request, string tenant)
    {
        var issuer = $"{BaseOf(request)}{tenant}/";
        // Only these four members are given; Azure AD's configuration also lists the authorization
        // endpoint, supported response types and more.
        return Results.Json(new JsonObject
        {
            ["issuer"] = issuer,
            ["token_endpoint"] = $"{issuer}oauth2/v2.0/token",
            ["jwks_uri"] = $"{issuer}discovery/v2.0/keys",
            ["id_token_signing_alg_values_supported"] = new JsonArray("RS256"),
        });
    }

    private static string AdfsIssuer(HttpRequest request) => $"{BaseOf(request)}adfs/services/trust";

    private IResult FederationMetadata(HttpRequest request)
    {
        var xml = $"""
            <EntityDescriptor xmlns="urn:oasis:names:tc:SAML:2.0:metadata" ID="_{_keyId}" entityID="{AdfsIssuer(request)}">
              <RoleDescriptor xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:fed="http://docs.oasis-open.org/wsfed/federation/200706" xsi:type="fed:SecurityTokenServiceType" protocolSupportEnumeration="http://docs.oasis-open.org/wsfed/federation/200706">
                <KeyDescriptor use="signing"><KeyInfo xmlns="http://www.w3.org/2000/09/xmldsig#"><X509Data><X509Certificate>{Convert.ToBase64String(_certificate.RawData)}</X509Certificate></X509Data></KeyInfo></KeyDescriptor>
                <fed:PassiveRequestorEndpoint><EndpointReference xmlns="http://www.w3.org/2005/08/addressing"><Address>{BaseOf(request)}adfs/ls/</Address></EndpointReference></fed:PassiveRequestorEndpoint>
              </RoleDescriptor>
            </EntityDescriptor>
            """;
        return Results.Text(xml, "application/samlmetadata+xml");
    }

    private static string Hidden(string name, string value) =>
        $"<input type=\"hidden\" name=\"{name}\" value=\"{WebUtility.HtmlEncode(value)}\" />";

    private static IResult SignInForm(HttpRequest request)
    {
        var query = request.Query;
        if (query["wa"] != "wsignin1.0" || string.IsNullOrEmpty(query["wtrealm"]))
            return Results.BadRequest("A WS-Federation sign-in request (wa=wsignin1.0, wtrealm) is expected.");

        var html = "<html><body><form method=\"post\" action=\"/adfs/ls/\">"
            + Hidden("wtrealm", query["wtrealm"]) + Hidden("wreply", query["wreply"]) + Hidden("wctx", query["wctx"])
            + "<label>User name <input name=\"username\" /></label><button type=\"submit\">Sign in</button></form></body></html>";
        return Results.Content(html, "text/html");
    }

    private async Task<IResult> SignInAsync(HttpContext context)
    {
        var form = await context.Request.ReadFormAsync();
        string user = form["username"], realm = form["wtrealm"], reply = form["wreply"];
        // Any user name is accepted with no password; ADFS authenticates the user before it issues
        // a token.
        if (string.IsNullOrWhiteSpace(user) || string.IsNullOrEmpty(realm))
            return Results.BadRequest("A user name and the realm are required.");

        var now = DateTime.UtcNow;
        var handler = new Saml2SecurityTokenHandler();
        var token = handler.CreateToken(new SecurityTokenDescriptor
        {
            Issuer = AdfsIssuer(context.Request),
            Audience = realm,
            Subject = new ClaimsIdentity(new[]
            {
                new Claim(ClaimTypes.NameIdentifier, user),
                new Claim(ClaimTypes.Upn, user),
                new Claim(ClaimTypes.Name, user),
            }),
            IssuedAt = now,
            NotBefore = now,
            Expires = now.AddHours(1),
            SigningCredentials = new SigningCredentials(new X509SecurityKey(_certificate), SecurityAlgorithms.RsaSha256Signature, SecurityAlgorithms.Sha256Digest),
        });
        var result = "<t:RequestSecurityTokenResponse xmlns:t=\"http://schemas.xmlsoap.org/ws/2005/02/trust\">"
            + "<t:RequestedSecurityToken>" + handler.WriteToken(token) + "</t:RequestedSecurityToken>"
            + "<t:TokenType>urn:oasis:names:tc:SAML:2.0:assertion</t:TokenType>"
            + "<t:RequestType>http://schemas.xmlsoap.org/ws/2005/02/trust/Issue</t:RequestType>"
            + "</t:RequestSecurityTokenResponse>";

        var html = $"<html><body onload=\"document.forms[0].submit()\"><form method=\"post\" action=\"{WebUtility.HtmlEncode(string.IsNullOrEmpty(reply) ? realm : reply)}\">"
            + Hidden("wa", "wsignin1.0") + Hidden("wresult", result) + Hidden("wctx", form["wctx"])
            + "</form></body></html>";
        return Results.Content(html, "text/html");
    }
}
