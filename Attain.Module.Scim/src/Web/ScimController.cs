/*
 * Serves the SCIM User endpoints and the discovery endpoints, with the ScimAuthorize filter
 * running before any action. Each user action runs its work inside Handle, so every exception
 * becomes a SCIM Error body with a matching status code. Request bodies go through ReadBodyAsync.
 * Users leave through ScimUserMapper, with absolute links built by BuildLocation from the request
 * and site settings. The correlation identifier stored by the filter is handed to every
 * provisioning call, so the service's work can be tied to the filter's log lines. PUT, Groups and
 * Bulk answer 501 at once.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Module.Scim.Core;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Attain.Module.Scim.Web
{
    /// <summary>
    /// The SCIM service provider endpoints. Enterprise identity providers deliver the personnel lifecycle
    /// over the IETF SCIM protocol; only the User resource is supported. The provisioning is delegated to
    /// IScimProvisioningService.
    /// </summary>
    [ScimAuthorize]
    [Route("scim")]
    [Route("scim/v2")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class ScimController : ControllerBase
    {
        /// <summary>
        /// The same key under which ScimAuthorizeAttribute stores the correlation identifier in
        /// HttpContext.Items.
        /// </summary>
        internal const string CorrelationIdentifierKey = "ScimCorrelationIdentifier";
        /// <summary>
        /// Page size used when the client sends no count; MaxCount caps any count and is also
        /// advertised as the filter maxResults.
        /// </summary>
        private const int DefaultCount = 100;
        private const int MaxCount = 1000;

        private readonly IScimProvisioningService _provisioning;
        private readonly AttainSettings _attainSettings;

        public ScimController(IScimProvisioningService provisioning, AttainSettings attainSettings)
        {
            _provisioning = provisioning;
            _attainSettings = attainSettings;
        }

        /// <summary>
        /// The correlation identifier of the current request, as set by the authorization filter. Falls back
        /// to a freshly generated one when no authorization filter has established it.
        /// </summary>
        private string CorrelationIdentifier
        {
            get
            {
                // The as cast yields null when the item is missing or is not a string; in that
                // case each read makes a different identifier, since nothing is written back.
                string? value = HttpContext.Items[CorrelationIdentifierKey] as string;
                if (value == null)
                {
                    value = Guid.NewGuid().ToString();
                }
                return value;
            }
        }

        /// <summary>
        /// Finds users by a SCIM filter and returns them as a paged SCIM list response.
        /// </summary>
        [HttpGet("Users")]
        public Task<IActionResult> QueryUsers([FromQuery] string? filter, [FromQuery] int? startIndex, [FromQuery] int? count)
        {
            return Handle(async () =>
            {
                // SCIM paging is 1-based: an absent startIndex, 0 or a negative value all become
                // 1.
                int start = Math.Max(startIndex ?? 1, 1);
                // Worked values: no count gives 100, 5000 gives 1000, -3 gives 0.
                int max = Math.Clamp(count ?? DefaultCount, 0, MaxCount);
                // totalResults counts every match, while users holds at most max entries starting
                // at start.
                var (users, totalResults) = await _provisioning.QueryAsync(filter, start, max, CorrelationIdentifier);
                var resources = new JArray(users.Select(ToResource));
                // itemsPerPage reports the entries actually returned, which can be fewer than max
                // on the last page.
                var body = new JObject
                {
                    ["schemas"] = new JArray("urn:ietf:params:scim:api:messages:2.0:ListResponse"),
                    ["totalResults"] = totalResults,
                    ["startIndex"] = start,
                    ["itemsPerPage"] = users.Count,
                    ["Resources"] = resources
                };
                return Json(HttpStatusCode.OK, body);
            });
        }

        [HttpGet("Users/{identifier}")]
        public Task<IActionResult> GetUser(string identifier)
        {
            return Handle(async () =>
            {
                // The identifier is unescaped, the reverse of the EscapeDataString used when
                // building the resource location.
                Storage.Entities.EXTScimUser? user = await _provisioning.RetrieveAsync(Uri.UnescapeDataString(identifier), CorrelationIdentifier);
                if (user == null)
                {
                    throw new ScimException(HttpStatusCode.NotFound, $"Resource {identifier} not found.");
                }
                return Json(HttpStatusCode.OK, ToResource(user));
            });
        }

        [HttpPost("Users")]
        public Task<IActionResult> CreateUser()
        {
            return Handle(async () =>
            {
                // A body that is not a JSON object raises a ScimException that Handle turns into a
                // 400 invalidSyntax error.
                JObject body = await ReadBodyAsync();
                Storage.Entities.EXTScimUser user = await _provisioning.CreateAsync(body, CorrelationIdentifier);

                var resource = ToResource(user);
                // The Location header repeats meta.location of the created resource, when the
                // mapper sets one.
                JToken? location = resource["meta"]?["location"];
                Response.Headers.Location = location?.ToString();
                return Json(HttpStatusCode.Created, resource);
            });
        }

        /// <summary>
        /// Applies a SCIM PATCH request to a user.
        /// </summary>
        [HttpPatch("Users/{identifier}")]
        public Task<IActionResult> PatchUser(string identifier)
        {
            return Handle(async () =>
            {
                JObject body = await ReadBodyAsync();
                // A successful PATCH answers 204 with no body, so the client does not receive the
                // updated resource.
                await _provisioning.UpdateAsync(Uri.UnescapeDataString(identifier), body, CorrelationIdentifier);
                return NoContent();
            });
        }

        [HttpDelete("Users/{identifier}")]
        public Task<IActionResult> DeleteUser(string identifier)
        {
            return Handle(async () =>
            {
                await _provisioning.DeleteAsync(Uri.UnescapeDataString(identifier), CorrelationIdentifier);
                return NoContent();
            });
        }

        [HttpPut("Users/{identifier}")]
        public IActionResult ReplaceUser(string identifier)
        {
            return Error(HttpStatusCode.NotImplemented, "Replacing a user is not supported. Use PATCH to update the user.");
        }

        /// <summary>
        /// The catch-all segment lets this single action answer Groups with any sub-path under all
        /// five verbs.
        /// </summary>
        [AcceptVerbs("GET", "POST", "PUT", "PATCH", "DELETE", Route = "Groups/{**identifier}")]
        public IActionResult Groups()
        {
            return Error(HttpStatusCode.NotImplemented, "Groups are not supported. Provision users only.");
        }

        [HttpPost("Bulk")]
        public IActionResult Bulk()
        {
            return Error(HttpStatusCode.NotImplemented, "Bulk operations are not supported.");
        }

        [HttpGet("ServiceProviderConfig")]
        public IActionResult ServiceProviderConfig()
        {
            // The filter maxResults repeats MaxCount, the same cap QueryUsers clamps count to.
            var body = new JObject
            {
                ["schemas"] = new JArray("urn:ietf:params:scim:schemas:core:2.0:ServiceProviderConfig"),
                ["patch"] = new JObject { ["supported"] = true },
                ["bulk"] = new JObject { ["supported"] = false, ["maxOperations"] = 0, ["maxPayloadSize"] = 0 },
                ["filter"] = new JObject { ["supported"] = true, ["maxResults"] = MaxCount },
                ["changePassword"] = new JObject { ["supported"] = false },
                ["sort"] = new JObject { ["supported"] = false },
                ["etag"] = new JObject { ["supported"] = false },
                ["authenticationSchemes"] = new JArray(new JObject
                {
                    ["type"] = "oauthbearertoken",
                    ["name"] = "OAuth Bearer Token",
                    ["description"] = "Authentication with the SCIM Module Authentication Token of the site.",
                    ["primary"] = true
                }),
                ["meta"] = new JObject
                {
                    ["resourceType"] = "ServiceProviderConfig",
                    ["location"] = BuildLocation("ServiceProviderConfig")
                }
            };
            return Json(HttpStatusCode.OK, body);
        }

        [HttpGet("ResourceTypes")]
        public IActionResult ResourceTypes()
        {
            JToken user = UserResourceType();
            // Only the User resource type exists, so all counts are fixed at 1.
            var body = new JObject
            {
                ["schemas"] = new JArray("urn:ietf:params:scim:api:messages:2.0:ListResponse"),
                ["totalResults"] = 1,
                ["startIndex"] = 1,
                ["itemsPerPage"] = 1,
                ["Resources"] = new JArray(user)
            };
            return Json(HttpStatusCode.OK, body);
        }

        [HttpGet("ResourceTypes/User")]
        public IActionResult UserResourceTypeEndpoint()
        {
            return Json(HttpStatusCode.OK, UserResourceType());
        }

        /// <summary>
        /// A SCIM Error resource. The HTTP status code reflects the outcome, the scimType the cause.
        /// </summary>
        internal static ContentResult Error(HttpStatusCode status, string detail, string? scimType = null)
        {
            // The status goes out as a string, so 404 is written as "404".
            var body = new JObject
            {
                ["schemas"] = new JArray("urn:ietf:params:scim:api:messages:2.0:Error"),
                ["status"] = ((int)status).ToString()
            };
            // When scimType is null the property is left out entirely rather than written as null.
            if (scimType != null)
            {
                body["scimType"] = scimType;
            }
            body["detail"] = detail;
            return Json(status, body);
        }

        private static ContentResult Json(HttpStatusCode status, JToken body)
        {
            // The body is written compactly with the SCIM media type whatever the status.
            return new ContentResult
            {
                StatusCode = (int)status,
                ContentType = "application/scim+json",
                Content = body.ToString(Formatting.None)
            };
        }

        /// <summary>
        /// Maps every failure to a SCIM Error body.
        /// </summary>
        private static async Task<IActionResult> Handle(Func<Task<IActionResult>> action)
        {
            // The catch order matters: a ScimException keeps its own status and scimType,
            // ArgumentException and its subclasses give 400, NotImplementedException and
            // NotSupportedException give 501, and anything else gives 500 with the exception
            // message. Because the error is returned as a result, the filter logs it as a
            // processed request with that status rather than as an unhandled exception.
            try
            {
                return await action();
            }
            catch (ScimException error)
            {
                return Error(error.Status, error.Message, error.ScimType);
            }
            catch (ArgumentException error)
            {
                return Error(HttpStatusCode.BadRequest, error.Message);
            }
            catch (Exception error) when (error is NotImplementedException or NotSupportedException)
            {
                return Error(HttpStatusCode.NotImplemented, error.Message);
            }
            catch (Exception error)
            {
                return Error(HttpStatusCode.InternalServerError, error.Message);
            }
        }

        private async Task<JObject> ReadBodyAsync()
        {
            // Disposing the StreamReader also disposes the request body stream, so the body can be
            // read only once per request.
            using var reader = new StreamReader(Request.Body);
            string text = await reader.ReadToEndAsync();
            try
            {
                // DateParseHandling None keeps a date-like value verbatim instead of reviving it as a DateTime.
                using var json = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None };
                // JObject.Load throws JsonReaderException for an empty body or for JSON that is
                // not an object, such as an array, so those cases also become 400.
                return JObject.Load(json);
            }
            catch (JsonReaderException error)
            {
                throw new ScimException(HttpStatusCode.BadRequest, $"The request body is not a valid JSON object: {error.Message}", "invalidSyntax");
            }
        }

        private JObject ToResource(Storage.Entities.EXTScimUser user)
        {
            // A null identifier becomes empty and yields a location ending in "Users/"; an
            // identifier such as "a b" appears as "a%20b".
            return ScimUserMapper.ToResource(user, BuildLocation($"Users/{Uri.EscapeDataString(user.Identifier ?? "")}"));
        }

        private JObject UserResourceType()
        {
            return new JObject
            {
                ["schemas"] = new JArray("urn:ietf:params:scim:schemas:core:2.0:ResourceType"),
                ["id"] = "User",
                ["name"] = "User",
                ["endpoint"] = "/Users",
                ["schema"] = "urn:ietf:params:scim:schemas:core:2.0:User",
                ["schemaExtensions"] = new JArray(new JObject
                {
                    ["schema"] = "urn:ietf:params:scim:schemas:extension:enterprise:2.0:User",
                    ["required"] = false
                }),
                ["meta"] = new JObject
                {
                    ["resourceType"] = "ResourceType",
                    ["location"] = BuildLocation("ResourceTypes/User")
                }
            };
        }

        /// <summary>
        /// The location of a SCIM resource. A X-Forwarded-Proto header, when present, decides the scheme;
        /// otherwise the configured absolute URI of the site is used when its host matches the request's,
        /// and the request's own scheme and host in all other cases.
        /// </summary>
        private string BuildLocation(string relative)
        {
            // Keeps the prefix the client called: /scim/v2/Users gives /scim/v2, /scim/Users gives
            // /scim; StartsWithSegments matches whole segments only.
            string root = Request.Path.StartsWithSegments("/scim/v2", StringComparison.OrdinalIgnoreCase) ? "/scim/v2" : "/scim";
            string authority;
            // Only the first X-Forwarded-Proto value is used, and the host still comes from the
            // request.
            string? proto = Request.Headers["X-Forwarded-Proto"].FirstOrDefault();

            if (!string.IsNullOrEmpty(proto))
            {
                authority = $"{proto}://{Request.Host}";
            }
            else if (Uri.TryCreate(_attainSettings.SiteLink, UriKind.Absolute, out Uri? configured) && configured.Host.Equals(Request.Host.Host, StringComparison.OrdinalIgnoreCase))
            {
                authority = configured.GetLeftPart(UriPartial.Authority);
            }
            else
            {
                authority = $"{Request.Scheme}://{Request.Host}";
            }

            return $"{authority}{Request.PathBase}{root}/{relative}";
        }
    }
}
