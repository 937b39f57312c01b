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
}
