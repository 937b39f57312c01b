/*
 * Creates individuals with accounts through the program's routes. It checks them by reading them
 * back, listing and searching for them, and signing in as them, and in one case it queries the
 * database through the program's IDbContextFactory. Each test builds its names from JobApi.Unique,
 * so repeated runs against the same database find only their own rows.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class IndividualTests
{
    /// <summary>
    /// Every account made here gets this password, and SignInAsync signs in with it.
    /// </summary>
    private const string Password = "Xy7!kLm9#pQr2w";

    private readonly AttainApiFactory _factory;

    public IndividualTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task An_individual_created_from_the_default_reads_back_and_keeps_an_edit()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        // Unique appends a space and a GUID. Swapping the space for a dot gives a login such as
        // ivy.<guid> with no blank in it.
        var login = JobApi.Unique("ivy").Replace(' ', '.');
        var id = (int)(await client.CreateIndividualAsync("Ivy", "Created", login, Password))["id"];

        var individual = await client.GetResultAsync($"/api/v7/inditem/get/{id}");
        Assert.Equal(login, (string)individual["linkedAccount"]["accName"]);
        individual["firstName"] = "Ivana";
        await client.PostResultAsync("/api/v7/inditem/update", individual);

        Assert.Equal("Ivana", (string)(await client.GetResultAsync($"/api/v7/inditem/get/{id}"))["firstName"]);
        using var scope = _factory.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IDbContextFactory<AttainDbContext>>().CreateDbContext();
        // Creating an individual stores a self row in the inheritance table, with both ends set to
        // the new id.
        Assert.Equal(Attain.Contract.Enums.Direction.Self, db.Set<CORIndToIndInheritance>().Single(x => x.Ind1Id == id && x.Ind2Id == id).Direction);
    }

    [Fact]
    public async Task An_individual_without_a_login_is_refused_with_the_validation_error()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var individual = await client.GetResultAsync("/api/v7/inditem/default");
        individual["firstName"] = "No";
        individual["lastName"] = "Login";

        // CallAsync does not assert the status, so the 400 and its first validation error can be
        // read.
        var (status, body) = await client.CallAsync(HttpMethod.Post, "/api/v7/inditem/create", individual);

        Assert.Equal(400, status);
        Assert.Equal("Login cannot be empty.", (string)body["errors"][0]["message"]);
    }

    [Fact]
    public async Task An_individual_shows_in_the_list_and_the_sync_fetch()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var lastName = JobApi.Unique("Listed").Replace(" ", "");
        var created = await client.CreateIndividualAsync("Lisa", lastName, lastName.ToLowerInvariant(), Password);
        // Filtering on the created individual's own status id keeps the status filter from
        // excluding it, leaving the keyword to narrow the results.
        var statuses = new[] { new { id = (int)created["status"]["id"] } };

        var list = await client.PostResultAsync("/api/v7/ind/list?skip=0&take=20", new { statuses, keywordSearch = lastName });
        // The fetch route takes the filter nested under data, and takes skip and take in the body
        // rather than in the query.
        var fetched = await client.PostResultAsync("/api/v7/ind/fetch", new { data = new { statuses, keywordSearch = lastName, individuals = new { }, achievements = new { } }, skip = 0, take = 200 });

        Assert.Equal((int)created["id"], (int)Assert.Single(list["items"].AsArray())["id"]);
        Assert.Contains(fetched["items"].AsArray(), item => (int)item["id"] == (int)created["id"]);
    }

    [Fact]
    public async Task The_pick_lists_find_an_individual_by_a_keyword_in_another_case()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var lastName = JobApi.Unique("Picked").Replace(" ", "");
        var id = (int)(await client.CreateIndividualAsync("Pia", lastName, lastName.ToLowerInvariant(), Password))["id"];

        // The stored last name is mixed case and the keyword is upper case, so both pick lists
        // must match regardless of case.
        foreach (var list in new[] { "active", "activeaccounts" })
            Assert.Equal(id, (int)Assert.Single((await client.GetResultAsync($"/api/v7/inditem/list/{list}?keyword={lastName.ToUpperInvariant()}")).AsArray())["id"]);
    }

    [Fact]
    public async Task A_deactivated_account_cannot_sign_in_until_it_is_activated_again()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var login = JobApi.Unique("dora").Replace(' ', '.');
        var id = (int)(await client.CreateIndividualAsync("Dora", "Dormant", login, Password))["id"];

        var deactivated = await client.GetResultAsync($"/api/v7/inditem/account/{id}/active/false");
        var refused = await SignInAsync(login);
        await client.GetResultAsync($"/api/v7/inditem/account/{id}/active/true");
        var admitted = await SignInAsync(login);

        Assert.False((bool)deactivated["linkedAccount"]["active"]);
        Assert.Equal("The account is inactive.", (string)refused["message"]);
        Assert.False(string.IsNullOrEmpty((string)admitted["result"]["token"]));
    }

    private async Task<JsonNode> SignInAsync(string login)
    {
        // A client from CreateClient carries no administrator sign-in. The body is parsed whatever
        // the status, so a refusal's message can be read.
        using var anonymous = _factory.CreateClient();
        var response = await anonymous.PostAsJsonAsync("/api/v1.2/SignIn", new { username = login, password = Password });
        return JsonNode.Parse(await response.Content.ReadAsStringAsync());
    }
}
