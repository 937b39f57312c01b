/*
 * Turns a ServiceNow project URL into its GUID and fetches that project's record from the table
 * API as raw JSON text. GetProjectId tries three sources in order: a sysparm_projid query value,
 * then a sys_id inside a nested uri parameter that points at pm_project.do, then a regex over the
 * path and query. Any failure to find a GUID ends in an ArgumentException. The fetch methods read
 * the base URL, instance and token from the integration settings on each call.
 */
using System;
using System.Net.Http.Headers;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.WebUtilities;
using Attain.Contract;
using System.Threading.Tasks;
using Attain.Core.Contract.Configuration;

namespace Attain.Module.Hub.ServiceNow.Utilities
{
    public class ServiceNowLinkAnalyzer
    {
        /// <summary>
        /// With no configured base URL, this template is used, and FetchProjectAsync replaces its
        /// [i] with the instance name.
        /// </summary>
        internal static string ServiceNowOrganizationUrl => SvcSettings.BaseUrl ?? "https://[i].service-now.com/";

        static RegexOptions _projectRegexOptions = RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant;
        /// <summary>
        /// Group 2 captures 32 hex digits, with an optional hyphen allowed after the first 8 and
        /// after each following group of 4, so both hyphenated and bare GUIDs match.
        /// </summary>
        static Regex _projectRegex = new Regex(@"(sys_id=|sysparm_projid=|pm_project/)([0-9A-F]{8}[-]?(?:[0-9A-F]{4}[-]?){3}[0-9A-F]{12})", _projectRegexOptions);

        public static Guid GetProjectId(string url)
        {
            if (String.IsNullOrEmpty(url)) throw new ArgumentNullException(nameof(url));

            if (!Uri.TryCreate(url.ToLower(), UriKind.Absolute, out var uri))
                throw new ArgumentException($"Unable to create proper URI form the provided URL string '{url}'.", nameof(uri));

            // Any value that Guid.TryParse rejects becomes an ArgumentException quoting the
            // original URL.
            Func<string, Guid> pid = (value) => { if (Guid.TryParse(value, out var _)) return Guid.Parse(value); else throw new ArgumentException($"Unable to extract project GUID='{value}' from the provided URL string '{url}'.", nameof(url)); };

            var query = QueryHelpers.ParseQuery(uri.Query);

            if (query.ContainsKey("sysparm_projid")) return pid(query["sysparm_projid"].ToString());

            if (query.ContainsKey("uri"))
            {
                // The nested uri value is resolved against the outer host, so a relative value
                // such as "/pm_project.do?sys_id=..." becomes an absolute link whose own query can
                // be parsed.
                var internalLink = new Uri(new Uri($"https://{uri.Host}"), query["uri"]);
                var internalQuery = QueryHelpers.ParseQuery(internalLink.Query);

                if (internalLink.AbsolutePath.StartsWith("/pm_project.do") && internalQuery.ContainsKey("sys_id"))
                    return pid(internalQuery["sys_id"].ToString());
            }

            var m = _projectRegex.Match(uri.PathAndQuery);

            if (m.Success) return pid(m.Groups[2].Value);

            return pid("invalid"); // our pid function has a built-in exception message
        }

        /// <summary>
        /// Resolved from the service locator on every access, and throws when the ServiceNow
        /// section is null.
        /// </summary>
        static ServiceNowIntegrationSettings SvcSettings =>
            Sfx.Resolve<IAttainSettingsProvider>().GetIntegrations().ServiceNow ??
            throw new InvalidOperationException("Error getting ServiceNow settings.");

        internal static string Instance => SvcSettings.Instance;

        internal static string Token => SvcSettings.Token;

        public static string FetchProject(Guid projectId)
        {
            // Blocks until the async fetch completes, and GetResult rethrows its exception
            // directly.
            return FetchProjectAsync(projectId).GetAwaiter().GetResult();
        }

        public static async Task<string> FetchProjectAsync(Guid projectId)
        {
            using var client = new HttpClient();
            client.BaseAddress = new Uri(ServiceNowOrganizationUrl.Replace("[i]", Instance));
            var ua = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "1.0.0";
            client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("attain-hub", ua));
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Token);

            // Format "N" writes the GUID as 32 hex digits without hyphens for the record path.
            var response = await client.GetAsync($"/api/now/table/pm_project/{projectId.ToString("N")}");

            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                var mediaType = response.Content.Headers.ContentType?.MediaType ?? "";
                // A success status still fails if the media type is not JSON, since the body is
                // then not the expected record.
                if (!mediaType.Contains("json"))
                    throw new HttpRequestException($"ServiceNow returned {response.StatusCode} with unexpected content type '{mediaType}' instead of JSON. This usually indicates an authentication or redirect issue.");
                return content;
            }

            // Only a 401 maps to UnauthorizedAccessException; any other failure status raises
            // HttpRequestException with Source set to the request URI.
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                throw new UnauthorizedAccessException();

            throw new HttpRequestException($"Error getting ServiceNow Project. HttpClient returned status code '{response?.StatusCode}'.")
                { Source = response?.RequestMessage?.RequestUri?.ToString() };
        }
    }
}
