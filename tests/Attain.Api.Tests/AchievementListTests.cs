/*
 * Checks which achievements the list and fetch endpoints return for a filter. A filter names
 * statuses and a keyword, the last word of a unique title, so exactly one achievement matches. A
 * filter with no statuses returns nothing even with a keyword. The custom query parameter carries
 * the same kind of filter as Base64 of JSON.
 */
using System.Text.Json.Nodes;

namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class AchievementListTests
{
    private readonly AttainApiFactory _factory;

    public AchievementListTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task An_achievement_shows_in_the_list_and_the_sync_fetch_filtered_by_its_status_and_a_keyword()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var title = JobApi.Unique("Listed outcome");
        var created = await client.CreateAchievementAsync(title);
        var keyword = title.Split(' ').Last();
        // The filter uses the status the new achievement was created with, so that achievement
        // falls inside it.
        var statuses = new[] { new { id = (int)created["status"]["id"] } };

        var list = await client.PostResultAsync("/api/v7/ach/list?skip=0&take=20", new { statuses, keywordSearch = keyword });
        // fetch wraps the filter in data next to an empty map of achievement ids to times, and
        // takes skip and take in the body instead of the query string.
        var fetched = await client.PostResultAsync("/api/v7/ach/fetch", new
        {
            data = new { statuses, keywordSearch = keyword, achievements = new Dictionary<int, DateTime>() },
            skip = 0,
            take = 20
        });

        Assert.Equal(title, (string)Assert.Single(list["items"].AsArray())["title"]);
        Assert.Equal(1, (int)list["count"]);
        Assert.Equal((int)created["id"], (int)Assert.Single(fetched["items"].AsArray())["id"]);
    }

    [Fact]
    public async Task A_filter_without_statuses_lists_nothing_also_with_a_keyword()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var title = JobApi.Unique("Unlisted outcome");
        await client.CreateAchievementAsync(title);

        var list = await client.PostResultAsync("/api/v7/ach/list", new { keywordSearch = title.Split(' ').Last() });

        Assert.Empty(list["items"].AsArray());
    }

    [Fact]
    public async Task A_custom_filter_that_names_no_end_date_lists_the_achievement()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var title = JobApi.Unique("Custom listed outcome");
        var created = await client.CreateAchievementAsync(title);
        var custom = new { v = 7, rp = Array.Empty<int[]>(), st = new[] { (int)created["status"]["id"] }, pr = Array.Empty<int>(), ow = Array.Empty<int>(), so = 1, ks = title.Split(' ').Last() };
        // The filter goes JSON, then UTF-8 bytes, then Base64, then escaped, because Base64 can
        // contain +, / and =, which carry meaning in a query string.
        var encoded = Uri.EscapeDataString(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(System.Text.Json.JsonSerializer.Serialize(custom))));

        var list = await client.PostResultAsync($"/api/v7/ach/list?skip=0&take=20&custom={encoded}", null);

        Assert.Equal((int)created["id"], (int)Assert.Single(list["items"].AsArray())["id"]);
    }
}
