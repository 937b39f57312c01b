/*
 * Fetches a list of SharePoint sites through Microsoft Graph in two stages: an app-only OAuth
 * token is obtained from the login endpoint, then a single JSON batch of site queries is posted
 * with that token. Extra pages of the first query are pulled through GetNextPage, which reuses the
 * same authorized client and updates the caller's next-link by reference. Every HTTP call blocks
 * on .Result. The result is either a flat array of site JSON tokens or an anonymous object
 * carrying the raw error body of whichever stage failed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Attain.Core.Contract.Configuration;
using Attain.Contract;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core;

public class SharePointApiHelper
{
    /// <summary>
    /// Resolved again on every access, so each read re-queries the settings provider; it throws
    /// when the integrations hold no SharePoint section.
    /// </summary>
    private static SharePointIntegrationSettings SharePointSettings =>
        Sfx.Resolve<IAttainSettingsProvider>().GetIntegrations().SharePoint 
        ?? throw new InvalidOperationException("Error getting SharePoint settings.");

    public static object GetSites(string? personalFilter = null, Guid? userId = null)
    {
        // Falls back to the executing assembly when there is no entry assembly, and to "1.0.0"
        // when the file carries no version; the value becomes the User-Agent product version.
        var appVersion = FileVersionInfo.GetVersionInfo(
            Assembly.GetEntryAssembly()?.Location ?? Assembly.GetExecutingAssembly().Location
        ).FileVersion ?? "1.0.0";

        string token = null;
        using (var httpClient = new HttpClient())
        {
            var clientId = SharePointSettings.ClientId;
            var tenantId = SharePointSettings.TenantId;
            var clientToken = SharePointSettings.ClientToken;

            httpClient.BaseAddress = new Uri(SharePointSettings.LoginBaseUrl);
            httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("attain-hub", appVersion));
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));

            // Client-credentials grant: the token is issued to the app itself, with the default
            // scope of the Graph resource.
            var grantAssignRestRequest = new FormUrlEncodedContent(
                new Dictionary<string, string>
                {
                    { "client_id", clientId },
                    { "scope", "https://graph.microsoft.com/.default" },
                    { "client_secret", clientToken },
                    { "grant_type", "client_credentials" }
                }
            );
            var result = httpClient.PostAsync($"{tenantId}/oauth2/v2.0/token", grantAssignRestRequest).Result;

            if (result.IsSuccessStatusCode)
            {
                dynamic o = Newtonsoft.Json.JsonConvert.DeserializeObject(result.Content.ReadAsStringAsync().Result);
                // Reads access_token from the JSON reply; this token authorizes every later call,
                // including those made in GetNextPage.
                token = (string)o!.access_token;
            }
            else
            {
                var content = result.Content.ReadAsStringAsync().Result;
                // A failed token request ends the method here with {auth = body}, so no Graph call
                // is made.
                return new { auth = content };
            }
        }

        using (var httpClient = new HttpClient())
        {
            httpClient.BaseAddress = new Uri(SharePointSettings.GraphBaseUrl);
            httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("attain-hub", appVersion));
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            // A missing or non-numeric page size, such as null or "abc", falls back to 5000.
            if (!int.TryParse(SharePointSettings.SitesPageSize ?? string.Empty, out int pageSize))
            {
                pageSize = 5000;
            }

            // An empty or null filter becomes "support", which the personal-site request then
            // matches against display names.
            var pf = string.IsNullOrEmpty(personalFilter) ? "support" : personalFilter;
            var content = new StringContent(
                Newtonsoft.Json.JsonConvert.SerializeObject(
                    new
                    {
                        requests = userId == null ?
                        new[]
                        {
                            new { id = "1", method = "GET", url = $"/sites/getAllSites?$top={pageSize}&$select=id,displayName,webUrl&$filter=contains(webUrl,'sites/')" },
                            new { id = "2", method = "GET", url = $"/sites/getAllSites?$select=id,displayName,webUrl&$filter=contains(webUrl,'personal/')%20and%20contains(displayName,'{pf}')" },
                            new { id = "3", method = "GET", url = "/sites/root/sites?$select=id,displayName" }
                        } :
                        new[]
                        {
                            new { id = "1", method = "GET", url = $"/{userId?.ToString("D")}/sites?$select=id,displayName" },
                            new { id = "3", method = "GET", url = "/sites/root/sites?$select=id,displayName" }
                        }
                    }
                ), Encoding.UTF8, "application/json");
            var result = httpClient.PostAsync("$batch", content).Result;

            if (result.IsSuccessStatusCode)
            {
                var resultText = result.Content.ReadAsStringAsync().Result;
                dynamic response = Newtonsoft.Json.JsonConvert.DeserializeObject(resultText);
                var responses = (Newtonsoft.Json.Linq.JArray)response!.responses;
                // Only sub-responses with status 200 contribute; each one's body.value array is
                // flattened into a single sequence, so failed sub-requests are silently dropped.
                IEnumerable<Newtonsoft.Json.Linq.JToken> value = responses
                    .Select(r => (dynamic)r)
                    .Where(r => r.status == 200)
                    .Select(r => ((Newtonsoft.Json.Linq.JArray)r.body.value).ToArray())
                    .SelectMany(a => a)
                    .ToArray();

                // Paging follows only request "1"'s next link; the other requests are read as a
                // single page.
                var body = (Newtonsoft.Json.Linq.JObject)((dynamic)responses.First(r => ((dynamic)r).id == 1)).body;
                string? nextLink = body.ContainsKey("@odata.nextLink") ? body.GetValue("@odata.nextLink")?.ToObject<string?>() : null;
                while (nextLink != null)
                {
                    // A failed page comes back as an anonymous object, so the cast yields null and
                    // the loop stops with the sites gathered so far.
                    var nextPageResults = GetNextPage(httpClient, ref nextLink) as IEnumerable<Newtonsoft.Json.Linq.JToken>;
                    if (nextPageResults != null)
                    {
                        // Union appends the new page after the sites already collected.
                        value = value.Union(nextPageResults).ToArray();
                    }
                    else
                    {
                        break;
                    }
                }

                return value;
            }
            else
            {
                var content1 = result.Content.ReadAsStringAsync().Result;
                return new { batch = content1 };
            }
        }
    }

    /// <summary>
    /// Fetches one page by wrapping the next link in a one-request batch, sets nextLink to that
    /// page's own next link or null, and returns the page's sites, or {batch = body} on failure.
    /// </summary>
    public static object GetNextPage(HttpClient client, ref string nextLink)
    {
        var content = new StringContent(
            Newtonsoft.Json.JsonConvert.SerializeObject(
                new
                {
                    requests = new[]
                    {
                        new { id = "1", method = "GET", url = client.BaseAddress!.MakeRelativeUri(new Uri(nextLink)).ToString() }
                    }
                }
            ), Encoding.UTF8, "application/json");
        var result = client.PostAsync("$batch", content).Result;

        if (result.IsSuccessStatusCode)
        {
            var resultText = result.Content.ReadAsStringAsync().Result;
            var responses = (Newtonsoft.Json.Linq.JArray)((dynamic)Newtonsoft.Json.JsonConvert.DeserializeObject(resultText)!).responses;
            var body = (Newtonsoft.Json.Linq.JObject)((dynamic)responses[0]!).body!;
            // Updated before the items are read, so the caller's loop ends once a page has no
            // further link.
            nextLink = body.ContainsKey("@odata.nextLink") ? body.GetValue("@odata.nextLink")?.ToObject<string?>() : null;
            IEnumerable<Newtonsoft.Json.Linq.JToken> value = responses
                .Select(r => (dynamic)r)
                .Where(r => r.status == 200)
                .Select(r => ((Newtonsoft.Json.Linq.JArray)r.body.value).ToArray())
                .SelectMany(a => a)
                .ToArray();

            return value;
        }
        else
        {
            var content1 = result.Content.ReadAsStringAsync().Result;
            return new { batch = content1 };
        }
    }
}
