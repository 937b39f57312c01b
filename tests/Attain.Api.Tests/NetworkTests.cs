/*
 * Checks the canvas routes as the administrator. Two achievements are created and linked, and a
 * canvas is created holding the first one as a node. Adding the second one as a node is then
 * expected to answer an edge from the new node to the existing node. A lookup of a canvas id
 * outside the data is checked for its status and message.
 */
namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class NetworkTests
{
    private readonly AttainApiFactory _factory;

    public NetworkTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task A_canvas_of_two_linked_achievements_shows_their_link_and_an_unknown_canvas_is_not_found()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var parent = await client.CreateAchievementAsync(JobApi.Unique("Canvas parent"));
        var child = await client.CreateAchievementAsync(JobApi.Unique("Canvas child"));
        int parentId = (int)parent["id"], childId = (int)child["id"], typeId = (int)parent["itemType"]["id"];
        // The link is made before the canvas exists, so the edge that nodes/add answers below
        // comes from this parent-child link.
        await client.PostResultAsync("/api/v7/links/create", new { parentId, parentType = "ach", parentTypeId = typeId, childId, childType = "ach", childTypeId = typeId });

        var canvas = await client.PostResultAsync("/api/v7/network/create", new { title = JobApi.Unique("Canvas"), nodes = new[] { new { achId = parentId, x = 0, y = 0 } } });
        var added = await client.PostResultAsync($"/api/v7/network/{(int)canvas["id"]}/nodes/add", new[] { new { achId = childId, x = 100, y = 0 } });
        var unknown = await client.CallAsync(HttpMethod.Get, "/api/v7/network/get/999999");

        var edge = Assert.Single(added["edges"].AsArray());
        Assert.Equal((int)added["nodes"][0]["id"], (int)edge["fromNodeId"]);
        Assert.Equal((int)canvas["nodes"][0]["id"], (int)edge["toNodeId"]);
        Assert.Equal(500, unknown.Status);
        Assert.Equal("Canvas #999999 not found.", (string)unknown.Body["message"]);
    }
}
