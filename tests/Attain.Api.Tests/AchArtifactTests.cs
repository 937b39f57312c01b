/*
 * Creates a fresh achievement and reads its artifact summary, checking that the summary repeats
 * the achievement's id, reports no links and lists no linked sources.
 */
namespace Attain.Api.Tests;

/// <summary>The artifact links of an achievement (J66, Sources module).</summary>
[Collection(ProgramCollection.Name)]
public class AchArtifactTests
{
    private readonly AttainApiFactory _factory;

    public AchArtifactTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task A_new_achievement_has_no_artifact_links_and_no_linked_sources()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var achievement = await client.CreateAchievementAsync(JobApi.Unique("Artifacts"));

        var artifacts = await client.GetResultAsync($"/api/v7/achitem/artifacts/{achievement["id"]}");

        // The id and the link flag are compared as one tuple, so a failure shows both values
        // together.
        Assert.Equal(((int)achievement["id"], false), ((int)artifacts["achId"], (bool)artifacts["hasLinks"]));
        Assert.Empty(artifacts["linkedSources"].AsArray());
    }
}
