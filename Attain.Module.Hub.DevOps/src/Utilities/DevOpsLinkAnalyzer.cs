/*
 * Turns Azure DevOps work-item and sprint links into identifiers and calls the Azure DevOps REST
 * API with Basic credentials built from the configured username and PAT. GetWorkItemId reads the
 * id from a URL through ExtractWorkItem. GetSprintIdAsync takes project, team and sprint name from
 * a sprint URL and returns the matching iteration's API url, which FetchSprintAsync can then
 * request. SubscribeToUpdatesAsync registers a work-item-updated webhook through
 * HttpClientPostAsync. No state is cached: settings are resolved again on each property read, and
 * every request uses a new HttpClient, sends the same headers and maps 401 and other failures to
 * exceptions the same way.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Attain.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Module.Hub;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Attain.Module.Hub.DevOps.Utilities;

public partial class DevOpsLinkAnalyzer
{
    /// <summary>
    /// Falls back to the public host when BaseUrl is null; callers join it to Organization with no
    /// separator, so "{base}{org}/_apis/..." only forms a valid path when the base ends in a slash,
    /// as the fallback does.
    /// </summary>
    private static string AzureDevOpsOrganizationUrl => DevOpsSettings.BaseUrl ?? "https://dev.azure.com/";

    private const RegexOptions WorkItemRegexOptions = RegexOptions.IgnoreCase
        | RegexOptions.Compiled
        | RegexOptions.Singleline
        | RegexOptions.CultureInvariant
    ;

    /// <summary>
    /// Group 1 holds the digits after "_workitems/edit/", e.g. path
    /// "/org/proj/_workitems/edit/1234/" yields "1234"; the trailing slash is optional.
    /// </summary>
    [GeneratedRegex("_workitems/edit/(\\d+)(/)?", WorkItemRegexOptions)]
    private static partial Regex WorkItemRegex();

    /// <summary>
    /// Resolved through Sfx on every access, so Organization, Username and Pat each repeat the
    /// lookup; a missing DevOps section surfaces as InvalidOperationException.
    /// </summary>
    private static DevOpsIntegrationSettings DevOpsSettings
    {
        get
        {
            return Sfx.Resolve<IAttainSettingsProvider>().GetIntegrations().DevOps
                ?? throw new InvalidOperationException("Error getting DevOps settings.");
        }
    }

    private static string Organization => DevOpsSettings.Organization;

    private static string Username => DevOpsSettings.Username;

    private static string Pat => DevOpsSettings.Pat;

    public static int GetWorkItemId(string url)
    {
        // Null and empty both raise ArgumentNullException.
        if (string.IsNullOrEmpty(url))
        {
            throw new ArgumentNullException(nameof(url));
        }
        // The Uri is built from a lowercased copy, while the host test below runs on the original
        // string as a case-insensitive substring match anywhere in it.
        if (!Uri.TryCreate(url.ToLowerInvariant(), UriKind.Absolute, out Uri? uri))
        {
            throw new ArgumentException($"Unable to create proper URI from the provided URL string '{url}'.", nameof(url));
        }
        if (!url.Contains("dev.azure.com", StringComparison.OrdinalIgnoreCase) 
            && !url.Contains(".visualstudio.com/", StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException($"Provided URL does not appear to be an Azure DevOps link.", nameof(url));
        }
        // The query form "?workitem=N" takes precedence over the path form, so a URL carrying both
        // returns the query value.
        var query = HttpUtility.ParseQueryString(uri.Query);
        if (query["workitem"] != null)
        {
            return ExtractWorkItem(query["workitem"], url);
        }
        Match match = WorkItemRegex().Match(uri.AbsolutePath);
        if (match.Success)
        {
            return ExtractWorkItem(match.Groups[1].Value, url);
        }
        // With no id found, passing "invalid" makes ExtractWorkItem throw, so callers see the same
        // ArgumentException as for a non-numeric id.
        return ExtractWorkItem("invalid", url);
    }

    public static async Task<string> FetchWorkItemAsync(int workItemId)
    {
        // Basic credentials are the base64 of "username:pat"; the same encoding is repeated in
        // each request method.
        string encodedCreds = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Username}:{Pat}"));

        using var client = new HttpClient();
        using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, $"{AzureDevOpsOrganizationUrl}{Organization}/_apis/wit/workitems/{workItemId}");
        request.Headers.UserAgent.Add(new ProductInfoHeaderValue("attain-hub", "1.0.0"));
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        request.Headers.Authorization = new AuthenticationHeaderValue(scheme: "Basic", parameter: encodedCreds);
        // Asks the service to answer with a status code instead of redirecting to a sign-in page,
        // which lets the 401 branch below be reached.
        request.Headers.Add("X-TFS-FedAuthRedirect", "Suppress");

        using HttpResponseMessage response = await client.SendAsync(request);
        if (response.IsSuccessStatusCode)
        {
            // The raw JSON body is returned unparsed.
            return await response.Content.ReadAsStringAsync();
        }
        // A 401 becomes an UnauthorizedAccessException with no message; any other failure becomes
        // an HttpRequestException whose Source carries the request URI.
        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            throw new UnauthorizedAccessException();
        }
        throw new HttpRequestException($"Error getting DevOps Work Item. HttpClient returned status code '{response.StatusCode}'.")
        {
            Source = request.RequestUri?.ToString()
        };
    }

    public static async Task<string> SubscribeToUpdatesAsync(Guid projectId)
    {
        string encodedCreds = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Username}:{Pat}"));
        // The subscription routes workitem.updated events for the project to an HTTP consumer that
        // will send a Basic Authorization header built from these same credentials.
        var payload = new
        {
            PublisherId = "tfs",
            EventType = "workitem.updated",
            ResourceVersion = "1.0",
            ConsumerId = "webHooks",
            ConsumerActionId = "httpRequest",
            PublisherInputs = new
            {
                ProjectId = projectId.ToString("D"), // 8-4-4-4-12 format
            },
            ConsumerInputs = new
            {
                Url = "https://webhooks.example/api/hub/v1/devopsevent/update/0",
                basicAuthCredentials = new[] { $"Authorization:Basic {encodedCreds}" }
            },
        };

        // The path is relative; HttpClientPostAsync prepends the base URL, giving
        // "{base}{org}/_apis/hooks/subscriptions...".
        return await HttpClientPostAsync($"{Organization}/_apis/hooks/subscriptions?api-version=6.1-preview.1", payload);
    }

    //https://learn.microsoft.com/en-us/rest/api/azure/devops/work/team-settings/get-team-iterations?view=azure-devops-rest-7.0&tabs=HTTP
    public static async Task<string> GetSprintIdAsync(string url)
    {
        // Same validation as GetWorkItemId, plus a "/_sprints/" check.
        if (string.IsNullOrEmpty(url))
        {
            throw new ArgumentNullException(nameof(url));
        }
        //example sprint url: https://dev.azure.com/{organization}/{project}/_sprints/backlog/{Team}/{Sprint}
        if (!Uri.TryCreate(url.ToLowerInvariant(), UriKind.Absolute, out Uri? uri))
        {
            throw new ArgumentException($"Unable to create proper URI from the provided URL string '{url}'.", nameof(url));
        }
        if (!url.Contains("dev.azure.com", StringComparison.OrdinalIgnoreCase)
            && !url.Contains(".visualstudio.com/", StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException($"Provided URL does not appear to be an Azure DevOps link.", nameof(url));
        }
        if (!url.Contains("/_sprints/", StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException($"The provided URL string '{url}' does not appear to be a sprint.", nameof(url));
        }

        // The last segment is the sprint name, fully unescaped then lowercased for matching, e.g.
        // "Sprint%252012" becomes "Sprint%2012", then "sprint 12".
        string sprint = DecodeUrlString(uri.Segments.Last()).ToLowerInvariant();

        //https://dev.azure.com/{segment1:organization}/{segment2:project}...
        //https://{organization}.visualstudio.com/{segment1:project}...
        int segmentIndx = url.Contains("dev.azure.com", StringComparison.OrdinalIgnoreCase) ? 2 : 1;
        // Uri.Segments starts with "/", so for "/org/proj/_sprints/backlog/team/sprint" index 2 is
        // "proj/" and index 5 is "team/". On the visualstudio.com host the organization is in the
        // host name, shifting each index down by one. Both names come from the lowercased URI and
        // keep any percent-escapes.
        string project = uri.Segments[segmentIndx].Replace("/", "");
        //.../{project}/_sprints/{view}/{team}/...
        string team = uri.Segments[segmentIndx + 3].Replace("/", "");

        string encodedCreds = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Username}:{Pat}"));

        using var client = new HttpClient();
        using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, $"{AzureDevOpsOrganizationUrl}{Organization}/{project}/{team}/_apis/work/teamsettings/iterations?api-version=6.0");
        request.Headers.UserAgent.Add(new ProductInfoHeaderValue("attain-hub", "1.0.0"));
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        request.Headers.Authorization = new AuthenticationHeaderValue(scheme: "Basic", parameter: encodedCreds);
        request.Headers.Add("X-TFS-FedAuthRedirect", "Suppress");

        using HttpResponseMessage response = await client.SendAsync(request);
        if (response.IsSuccessStatusCode)
        {
            var json = await response.Content.ReadAsStringAsync();
            // The response is read dynamically; only its "value" array and each item's name and
            // url are used.
            dynamic result = JsonConvert.DeserializeObject(json);

            string selfUrl = "";
            if (result?.value != null)
            {
                foreach (var item in result.value)
                {
                    // Names are compared after lowercasing both sides, and the first match wins; a
                    // missing or empty list leaves selfUrl empty.
                    if (item.name?.ToString().ToLowerInvariant() == sprint)
                    {
                        selfUrl = item.url?.ToString() ?? "";
                        break;
                    }
                }
            }
            if (string.IsNullOrEmpty(selfUrl))
            {
                // A sprint that is not found raises a plain Exception rather than an
                // ArgumentException.
                throw new Exception($"Error getting DevOps Sprint '{sprint}' - not found.");
            }
            // The iteration's own API url is returned, suitable as the argument to
            // FetchSprintAsync.
            return selfUrl;
        }
        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            throw new UnauthorizedAccessException();
        }
        throw new HttpRequestException($"Error getting DevOps Iterations. HttpClient returned status code '{response.StatusCode}'.")
        {
            Source = request.RequestUri?.ToString()
        };
    }

    //https://learn.microsoft.com/en-us/rest/api/azure/devops/work/team-settings/get-team-iteration?view=azure-devops-rest-7.0&tabs=HTTP
    public static async Task<string> FetchSprintAsync(string sprintUrl)
    {
        // sprintUrl is sent verbatim with no base URL prepended, so it must already be absolute.
        string encodedCreds = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Username}:{Pat}"));

        using var client = new HttpClient();
        using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, sprintUrl);
        request.Headers.UserAgent.Add(new ProductInfoHeaderValue("attain-hub", "1.0.0"));
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        request.Headers.Authorization = new AuthenticationHeaderValue(scheme: "Basic", parameter: encodedCreds);
        request.Headers.Add("X-TFS-FedAuthRedirect", "Suppress");

        using HttpResponseMessage response = await client.SendAsync(request);
        if (response.IsSuccessStatusCode)
        {
            return await response.Content.ReadAsStringAsync();
        }
        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            throw new UnauthorizedAccessException();
        }
        throw new HttpRequestException($"Error getting DevOps Iteration. HttpClient returned status code '{response.StatusCode}'.")
        {
            Source = request.RequestUri?.ToString()
        };
    }

    /// <summary>
    /// Shared POST path, with the same headers and error mapping as the GET methods.
    /// </summary>
    private static async Task<string> HttpClientPostAsync(string api, object payload)
    {
        string encodedCreds = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Username}:{Pat}"));

        using var client = new HttpClient();
        using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, AzureDevOpsOrganizationUrl + api);
        request.Headers.UserAgent.Add(new ProductInfoHeaderValue("attain-hub", "1.0.0"));
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        request.Headers.Authorization = new AuthenticationHeaderValue(scheme: "Basic", parameter: encodedCreds);
        request.Headers.Add("X-TFS-FedAuthRedirect", "Suppress");

        // Newtonsoft keeps property names as declared, so the anonymous payload is sent with its
        // mixed casing, e.g. "PublisherId" and "basicAuthCredentials", unchanged.
        string json = JsonConvert.SerializeObject(payload);
        request.Content = new StringContent(json, Encoding.UTF8, "application/json");

        using HttpResponseMessage response = await client.SendAsync(request);
        if (response.IsSuccessStatusCode)
        {
            return await response.Content.ReadAsStringAsync();
        }
        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            throw new UnauthorizedAccessException();
        }
        throw new HttpRequestException($"Error posting to DevOps API. HttpClient returned status code '{response.StatusCode}'.")
        {
            Source = request.RequestUri?.ToString()
        };
    }

    internal static int ExtractWorkItem(string value, string originalUrl)
    {
        // Values that are non-numeric or outside int range, e.g. "99999999999", fail TryParse and
        // raise ArgumentException naming the original URL.
        if (!int.TryParse(value, out int workItemId))
        {
            throw new ArgumentException($"Unable to extract integer work item ID='{value}' from the provided URL string '{originalUrl}'.", nameof(originalUrl));
        }
        return workItemId;
    }

    private static string DecodeUrlString(string url) 
    {
        string newUrl;
        // Unescapes repeatedly until a pass changes nothing, so multiply-encoded text is fully
        // decoded; a string with no escapes returns after one pass.
        while ((newUrl = Uri.UnescapeDataString(url)) != url)
        {
            url = newUrl;
        }
        return newUrl;
    }
}
