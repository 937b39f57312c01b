/*
 * Sets up proxies through the settings routes as the administrator and checks what follows. The
 * first test has a manager with a proxy and a report who named the manager as proxy. It recreates
 * the proxies and then probes the ids after the last listed one for the automatic row. The second
 * test finds an individual by a unique last name and calls as that individual with the token the
 * proxy route answers.
 */
namespace Attain.Api.Tests;

/// <summary>
/// J37: recreating the proxies adds the automatic ones: a manager's proxy also stands for the reports who gave their
/// manager a proxy. J08: the administrator finds an individual among the accessible proxies and acts on their behalf.
/// </summary>
[Collection(ProgramCollection.Name)]
public class ProxyTests
{
    private readonly AttainApiFactory _factory;

    public ProxyTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task Recreating_the_proxies_adds_the_proxy_of_a_managers_report()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var manager = (int)(await client.CreateIndividualAsync("Max", "Manager", JobApi.Unique("max").Replace(' ', '.'), "Xy7!kLm9#pQr2w"))["id"];
        var report = (int)(await client.CreateIndividualAsync("Rita", "Report", JobApi.Unique("rita").Replace(' ', '.'), "Xy7!kLm9#pQr2w"))["id"];
        var proxy = (int)(await client.CreateIndividualAsync("Paul", "Proxy", JobApi.Unique("paul").Replace(' ', '.'), "Xy7!kLm9#pQr2w"))["id"];
        // This link makes the second individual a report of the first.
        await client.PostResultAsync("/api/v7/links/create", new { parentId = manager, parentType = "ind", parentTypeId = 2, childId = report, childType = "ind", childTypeId = 2 });
        await client.PostResultAsync("/api/v7/settings/proxies", new { ind = new { id = manager }, proxyInd = new { id = proxy }, reports = 2 });
        await client.PostResultAsync("/api/v7/settings/proxies", new { ind = new { id = report }, proxyInd = new { id = manager }, reports = 2 });
        // The highest listed id is taken before recreating, so the probe below starts at the first
        // id that can belong to a new row.
        var lastId = (await client.GetResultAsync("/api/v7/settings/proxies")).AsArray().Max(p => (int)p["id"]);

        Assert.True((bool)await client.GetResultAsync("/api/v7/settings/proxies/recreate"));

        // the automatic rows are not listed; the new one follows the last listed row
        var added = new List<System.Text.Json.Nodes.JsonNode>();
        // Five ids after the last listed one are read one by one, because automatic rows are not
        // listed. The p != null check skips any id that yields nothing.
        foreach (var id in Enumerable.Range(lastId + 1, 5))
            added.Add(await client.GetResultAsync($"/api/v7/settings/proxies/{id}"));
        Assert.Contains(added, p => p != null && (int)p["ind"]["id"] == report && (int)p["proxyInd"]["id"] == proxy && (int)p["reports"] == 3);
    }

    [Fact]
    public async Task The_administrator_acts_on_behalf_of_an_individual_with_the_proxy_token()
    {
        using var admin = await _factory.CreateAdministratorClientAsync();
        var lastName = JobApi.Unique("Behalf").Replace(" ", "");
        var ind = (int)(await admin.CreateIndividualAsync("Bea", lastName, $"{lastName}@proxy.example", "Xy7!kLm9#pQr2w"))["id"];

        var proxies = await admin.GetResultAsync($"/api/v7/account/proxies?keyword={lastName}");
        // The proxy route takes no body and answers a bearer token, which is used below as the
        // individual's token.
        var token = (string)await admin.PostResultAsync($"/api/v7/account/proxy/{ind}", null);

        Assert.Equal(ind, (int)proxies.AsArray().Single()["id"]);
        using var proxied = _factory.CreateClient();
        proxied.DefaultRequestHeaders.Authorization = new("Bearer", token);
        var context = await proxied.GetResultAsync("/api/v7/account/context");
        Assert.True((bool)context["isProxy"]);
        Assert.Equal(ind, (int)context["individualId"]);
    }
}
