using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class SupportTests
{
    private const string Password = "Xy7!kLm9#pQr2w";

    private readonly AttainApiFactory _factory;

    public SupportTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task A_support_ticket_made_from_the_default_is_listed_and_deleted_with_its_checksum()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var ticket = await client.GetResultAsync("/api/v7/support/default");
        ticket["description"] = JobApi.Unique("The export does nothing");
        ticket["platform"] = "Firefox";
        ticket["applicationLog"] = "-";

        var id = (int)(await client.PostResultAsync("/api/v7/support/create", ticket))["id"];
        var listed = (await client.PostResultAsync("/api/v7/support/list", new { skip = 0, take = 50 })).AsArray();

        Assert.Equal("New", (string)listed.Single(t => (int)t["id"] == id)["statusData"]["title"]);
        Assert.True((bool)await client.GetResultAsync($"/api/v7/support/delete/{id}?checksum={JobApi.Checksum($"{id}")}"));
        Assert.Null((await client.GetResultAsync($"/api/v7/support/get?id={id}"))["description"]);
    }

    [Fact]
    public async Task A_user_without_site_management_does_not_read_another_accounts_ticket()
    {
        using var admin = await _factory.CreateAdministratorClientAsync();
        var ticket = await admin.GetResultAsync("/api/v7/support/default");
        ticket["description"] = JobApi.Unique("The report is wrong");
        ticket["platform"] = "Firefox";
        ticket["applicationLog"] = "-";
        var id = (int)(await admin.PostResultAsync("/api/v7/support/create", ticket))["id"];
        var login = JobApi.Unique("sam").Replace(' ', '.');
        await admin.CreateIndividualAsync("Sam", "User", login, Password);
        using var user = await SignInAsync(login);

        var (_, body) = await user.CallAsync(HttpMethod.Get, $"/api/v7/support/get?id={id}");

        Assert.NotEqual((string)ticket["description"], (string)body?["result"]?["description"]);
    }

    private async Task<HttpClient> SignInAsync(string login)
    {
        var client = _factory.CreateClient();
        var response = await client.PostAsJsonAsync("/api/v1.2/SignIn", new { username = login, password = Password });
        var token = (string)JsonNode.Parse(await response.Content.ReadAsStringAsync())["result"]["token"];
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }
}
