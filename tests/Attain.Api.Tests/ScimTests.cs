/*
 * Drives the SCIM endpoints end to end. Each test signs in as the administrator, switches the
 * module on and reads its token through the site settings, then calls /scim/v2 with a second
 * client that carries that token as a bearer. Users are created with a SCIM core User body. Tests
 * then read, filter, patch and delete them, import them into individuals through the ETL route, or
 * look them up in the SCIM request log. The enable setting is site-wide, so the test that switches
 * it off switches it back on before asserting anything.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;

namespace Attain.Api.Tests;

/// <summary>
/// SCIM 2.0 provisioning (/scim/v2/...): the module is switched on by the administrator through the site setting
/// ref*scim-module-enabled, and answers only to the site's SCIM token (ref*scim-module-token).
/// </summary>
[Collection(ProgramCollection.Name)]
public class ScimTests
{
    private readonly AttainApiFactory _factory;

    public ScimTests(AttainApiFactory factory) => _factory = factory;

    /// <summary>
    /// Saves the enable setting first, then builds a fresh client whose only authorization is the
    /// SCIM token read back from the settings. Callers keep the administrator client for any later
    /// setting change.
    /// </summary>
    private async Task<HttpClient> CreateScimClientAsync(HttpClient administrator)
    {
        await SystemSettings.SetAsync(administrator, "ref*scim-module-enabled", "true");
        var client = _factory.CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await SystemSettings.GetAsync(administrator, "ref*scim-module-token"));
        return client;
    }

    /// <summary>
    /// Every SCIM request body here goes through this, in UTF-8 with the application/scim+json
    /// media type.
    /// </summary>
    private static StringContent Scim(string json) => new(json, Encoding.UTF8, "application/scim+json");

    /// <summary>
    /// The userName is also sent as the primary work email. The method asserts 201 and returns the
    /// server-assigned id so later calls can address /Users/{id}. The raw string interpolation does
    /// no JSON escaping, so the arguments must not hold quotes or backslashes.
    /// </summary>
    private static async Task<string> CreateUserAsync(HttpClient scim, string userName, string externalId, string givenName, string familyName)
    {
        var response = await scim.PostAsync("/scim/v2/Users", Scim($$"""
            {"schemas":["urn:ietf:params:scim:schemas:core:2.0:User"],"externalId":"{{externalId}}","userName":"{{userName}}","active":true,
             "name":{"givenName":"{{givenName}}","familyName":"{{familyName}}"},"emails":[{"value":"{{userName}}","type":"work","primary":true}]}
            """));
        Assert.Equal(201, (int)response.StatusCode);
        return (string)JsonNode.Parse(await response.Content.ReadAsStringAsync())["id"];
    }

    [Fact]
    public async Task A_provisioned_user_is_created_read_patched_deactivated_and_deleted()
    {
        using var administrator = await _factory.CreateAdministratorClientAsync();
        using var scim = await CreateScimClientAsync(administrator);

        var id = await CreateUserAsync(scim, "nora.quill@scim.example", "ext-nora-quill", "Nora", "Quill");

        // The filter expression holds spaces and quotes, so it is URL-escaped. Exactly one match
        // is expected, so the user names used in this class must stay distinct from each other.
        var found = JsonNode.Parse(await scim.GetStringAsync("/scim/v2/Users?filter=" + Uri.EscapeDataString("userName eq \"nora.quill@scim.example\"")));
        Assert.Equal(1, (int)found["totalResults"]);
        Assert.Equal(id, (string)found["Resources"][0]["id"]);

        // Two replace operations go in one PatchOp body, a sub-attribute path and the active flag.
        // A 204 carries no body, so the user is read again to check both.
        var patch = await scim.PatchAsync($"/scim/v2/Users/{id}", Scim("""
            {"schemas":["urn:ietf:params:scim:api:messages:2.0:PatchOp"],"Operations":[
             {"op":"replace","path":"name.familyName","value":"Quillon"},{"op":"replace","path":"active","value":false}]}
            """));
        Assert.Equal(204, (int)patch.StatusCode);

        var user = JsonNode.Parse(await scim.GetStringAsync($"/scim/v2/Users/{id}"));
        Assert.Equal("Quillon", (string)user["name"]["familyName"]);
        Assert.False((bool)user["active"]);

        // Reading the same id after the delete must answer 404, which shows the user is gone and
        // not only deactivated.
        Assert.Equal(204, (int)(await scim.DeleteAsync($"/scim/v2/Users/{id}")).StatusCode);
        Assert.Equal(404, (int)(await scim.GetAsync($"/scim/v2/Users/{id}")).StatusCode);
    }

    [Fact]
    public async Task Patching_an_email_of_another_type_keeps_the_work_email()
    {
        using var administrator = await _factory.CreateAdministratorClientAsync();
        using var scim = await CreateScimClientAsync(administrator);
        var id = await CreateUserAsync(scim, "ida.marsh@scim.example", "ext-ida-marsh", "Ida", "Marsh");

        // An add aimed at the home-typed email through a value filter in the path. The expected
        // list afterwards keeps the work email first and adds the new one second, so the patch
        // must append rather than overwrite.
        var patch = await scim.PatchAsync($"/scim/v2/Users/{id}", Scim("""
            {"schemas":["urn:ietf:params:scim:api:messages:2.0:PatchOp"],"Operations":[
             {"op":"add","path":"emails[type eq \"home\"].value","value":"ida@home.example"}]}
            """));
        Assert.Equal(204, (int)patch.StatusCode);

        var emails = JsonNode.Parse(await scim.GetStringAsync($"/scim/v2/Users/{id}"))["emails"].AsArray();
        Assert.Equal(["ida.marsh@scim.example", "ida@home.example"], emails.Select(e => (string)e["value"]));
    }

    [Fact]
    public async Task Discovery_describes_the_service_and_its_user_resource()
    {
        using var administrator = await _factory.CreateAdministratorClientAsync();
        using var scim = await CreateScimClientAsync(administrator);

        var config = JsonNode.Parse(await scim.GetStringAsync("/scim/v2/ServiceProviderConfig"));
        var types = JsonNode.Parse(await scim.GetStringAsync("/scim/v2/ResourceTypes"));

        Assert.True((bool)config["patch"]["supported"]);
        Assert.False((bool)config["bulk"]["supported"]);
        // Only the first resource type is checked, so the user type must be listed first.
        Assert.Equal("/Users", (string)types["Resources"][0]["endpoint"]);
    }

    [Fact]
    public async Task The_module_answers_only_when_switched_on_and_only_to_the_site_token()
    {
        using var administrator = await _factory.CreateAdministratorClientAsync();
        using var scim = await CreateScimClientAsync(administrator);
        using var stranger = _factory.CreateClient();
        stranger.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "not-the-token");

        // While the module is on, a bearer other than the site token is refused with 401.
        Assert.Equal(401, (int)(await stranger.GetAsync("/scim/v2/Users")).StatusCode);

        // The setting is switched off and back on around a single request, and the response is
        // asserted only afterwards. A failing assertion therefore cannot leave the shared setting
        // off.
        await SystemSettings.SetAsync(administrator, "ref*scim-module-enabled", "false");
        var disabled = await scim.GetAsync("/scim/v2/Users");
        await SystemSettings.SetAsync(administrator, "ref*scim-module-enabled", "true");

        // With the module off, even the valid token gets 404 together with the explaining message,
        // not 401.
        Assert.Equal(404, (int)disabled.StatusCode);
        Assert.Contains("The SCIM module is disabled.", await disabled.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Unsupported_requests_answer_with_scim_errors()
    {
        using var administrator = await _factory.CreateAdministratorClientAsync();
        using var scim = await CreateScimClientAsync(administrator);

        // Three rejected shapes: a create without externalId (400), a full PUT replace (501, even
        // for an id that matches no user), and a filter on title (400).
        var noExternalId = await scim.PostAsync("/scim/v2/Users", Scim("""{"userName":"no.external@scim.example"}"""));
        var replace = await scim.PutAsync("/scim/v2/Users/any", Scim("{}"));
        var filter = await scim.GetAsync("/scim/v2/Users?filter=" + Uri.EscapeDataString("title eq \"x\""));

        Assert.Equal(400, (int)noExternalId.StatusCode);
        Assert.Equal(501, (int)replace.StatusCode);
        Assert.Equal(400, (int)filter.StatusCode);
    }

    [Fact]
    public async Task Importing_the_scim_users_makes_each_active_one_an_individual_with_an_account()
    {
        using var administrator = await _factory.CreateAdministratorClientAsync();
        using var scim = await CreateScimClientAsync(administrator);
        // The ETL setting is switched on before the import route is called, and it is left on.
        await SystemSettings.SetAsync(administrator, "etl*enable", "true");
        await CreateUserAsync(scim, "olga.reyes@scim.example", "ext-olga-reyes", "Olga", "Reyes");

        // The import is checked in two places: the latest ETL log must name the created user, and
        // the active-accounts list must hold an item titled with the given and family name.
        var import = await administrator.GetAsync("/api/v7/etl/scim");

        Assert.Equal(200, (int)import.StatusCode);
        var log = await administrator.GetStringAsync("/api/v7/etl/latestlog");
        Assert.Contains("Created user Olga Reyes", log);
        var accounts = await administrator.GetStringAsync("/api/v7/inditem/list/activeaccounts");
        Assert.Contains("\"title\":\"Olga Reyes\"", accounts);
    }

    [Fact]
    public async Task The_scim_log_lists_the_requests_filtered_by_operation_and_keyword()
    {
        using var administrator = await _factory.CreateAdministratorClientAsync();
        using var scim = await CreateScimClientAsync(administrator);
        var id = await CreateUserAsync(scim, "piet.lowe@scim.example", "ext-piet-lowe", "Piet", "Lowe");

        // Filters the log by the create operation and a keyword made of the given and family name,
        // and expects exactly one entry.
        var response = await administrator.PostAsJsonAsync("/api/a7/scimlog/list",
            new { skip = 0, take = 10, data = new { operations = new[] { "create" }, keyword = "Piet Lowe" } });

        var items = JsonNode.Parse(await response.Content.ReadAsStringAsync())["result"]["items"].AsArray();
        var item = Assert.Single(items);
        Assert.Equal("create-info", (string)item["kind"]);
        // The logged URI is /scim/Users with the new id appended and without the v2 segment, even
        // though the create was posted to the collection.
        Assert.Equal($"POST /scim/Users/{id}", (string)item["requestUri"]);
    }
}
