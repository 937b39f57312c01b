/*
 * Creates an achievement from the default template with raw HttpClient calls, unwrapping each
 * answer's result by hand. It then checks that the achievement gets a positive id and appears in
 * the home page's latest updates.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class AchievementTests
{
    private readonly AttainApiFactory _factory;

    public AchievementTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task An_achievement_created_from_the_default_shows_in_the_latest_updates_of_the_home_page()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var achievement = JsonNode.Parse(await client.GetStringAsync("/api/v7/AchItem/default"))["result"];
        achievement["title"] = "Cut the lead time";

        var created = JsonNode.Parse(await (await client.PostAsJsonAsync("/api/v7/AchItem/create", achievement)).Content.ReadAsStringAsync());
        var id = (int)created["result"]["id"];

        Assert.True(id > 0);
        // The raw JSON is searched for the id followed by a comma, so an id of 12 cannot match an
        // item 123.
        Assert.Contains($"\"itemId\":{id},", await client.GetStringAsync("/api/v7/home/latest"));
    }
}
