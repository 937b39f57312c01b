/*
 * Checks the keyword search routes against achievements that each test creates. The last word of
 * the title returned by JobApi.Unique is the keyword, and the asserted counts assume that word
 * matches only this test's achievements. The count route reports per item type, and the find route
 * pages with skip inside a tab.
 */
namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class SearchTests
{
    private readonly AttainApiFactory _factory;

    public SearchTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task The_keyword_search_counts_and_finds_an_achievement_by_a_word_of_its_title()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var title = JobApi.Unique("Searchable outcome");
        var id = (int)(await client.CreateAchievementAsync(title))["id"];
        var keyword = title.Split(' ').Last();

        var count = await client.GetResultAsync($"/api/v7/search/count?keywords={keyword}");
        var found = await client.GetResultAsync($"/api/v7/search/find?keywords={keyword}&tab=all&skip=0");

        Assert.Equal(1, (int)count["ach"]);
        var item = Assert.Single(found["items"].AsArray());
        Assert.Equal(id, (int)item["id"]);
        Assert.Equal("ach", (string)item["type"]);
    }

    [Fact]
    public async Task A_later_search_page_skips_the_results_of_the_earlier_page()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var title = JobApi.Unique("Paged outcome");
        var keyword = title.Split(' ').Last();
        await client.CreateAchievementAsync(title);
        await client.CreateAchievementAsync(title + " again");

        // With skip=0 the page must hold both achievements. With skip=1 the one item left must be
        // the second item of the first page, so the order must stay the same between calls.
        var first = await client.GetResultAsync($"/api/v7/search/find?keywords={keyword}&tab=ach&skip=0");
        var second = await client.GetResultAsync($"/api/v7/search/find?keywords={keyword}&tab=ach&skip=1");

        Assert.Equal(2, first["items"].AsArray().Count);
        Assert.Equal((int)first["items"][1]["id"], (int)Assert.Single(second["items"].AsArray())["id"]);
    }
}
