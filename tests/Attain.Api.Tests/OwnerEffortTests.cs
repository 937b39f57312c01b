/*
 * Links a new individual to a new achievement as its owner, then sets that owner's effort range
 * and incentive. The achievement is read back, and the values are expected on its single
 * individual link. An inverted range is sent afterwards and must be refused with 400, with the
 * stored values left unchanged.
 */
namespace Attain.Api.Tests;

/// <summary>J13: an owner's effort and incentive on an achievement are kept on the owner's link.</summary>
[Collection(ProgramCollection.Name)]
public class OwnerEffortTests
{
    private readonly AttainApiFactory _factory;

    public OwnerEffortTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task The_effort_and_incentive_of_an_owner_show_on_the_achievement()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var achievement = await client.CreateAchievementAsync(JobApi.Unique("Effort outcome"));
        var individual = await client.CreateIndividualAsync("Eve", "Effort", JobApi.Unique("eve").Replace(' ', '.'), "Xy7!kLm9#pQr2w");
        int achId = (int)achievement["id"], indId = (int)individual["id"];
        // The owner link is made first, and the effort and incentive values are read back from it
        // under indLinks.
        await client.PostResultAsync("/api/v7/links/create", new { parentId = achId, parentType = "ach", parentTypeId = (int)achievement["itemType"]["id"], childId = indId, childType = "ind", childTypeId = (int)individual["itemType"]["id"] });

        Assert.True((bool)await client.PostResultAsync("/api/v7/achitem/effort", new { achievementId = achId, individualId = indId, minEffort = 10, maxEffort = 40 }));
        Assert.True((bool)await client.PostResultAsync("/api/v7/achitem/incentive", new { achievementId = achId, individualId = indId, incentive = 500 }));
        // A minEffort of 50 above a maxEffort of 40 is the refused case. The read below still
        // shows 10 and 40.
        var (status, body) = await client.CallAsync(HttpMethod.Post, "/api/v7/achitem/effort", new { achievementId = achId, individualId = indId, minEffort = 50, maxEffort = 40 });

        var owner = Assert.Single((await client.GetResultAsync($"/api/v7/achitem/get/{achId}"))["indLinks"].AsArray());
        Assert.Equal((10, 40, 500), ((int)owner["minEffort"], (int)owner["maxEffort"], (int)owner["incentive"]));
        Assert.Equal(400, status);
        Assert.Contains("Maximum effort cannot be less than minimum.", body.ToJsonString());
    }
}
