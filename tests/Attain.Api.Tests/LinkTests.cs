/*
 * Links one achievement to a child achievement and to an individual through the links route. It
 * then reads one link back and checks that the parent achievement lists each under its own link
 * kind.
 */
using System.Text.Json.Nodes;

namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class LinkTests
{
    private readonly AttainApiFactory _factory;

    public LinkTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task An_achievement_linked_to_a_child_achievement_and_an_individual_shows_both_links()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var parent = await client.CreateAchievementAsync(JobApi.Unique("Parent outcome"));
        var child = await client.CreateAchievementAsync(JobApi.Unique("Child outcome"));
        var login = JobApi.Unique("owner").Replace(' ', '.');
        var individual = await client.CreateIndividualAsync("Olga", "Owner", login, "Xy7!kLm9#pQr2w");
        int parentId = (int)parent["id"], childId = (int)child["id"], indId = (int)individual["id"];

        // Each link names both ends by id, type key and item type id, with the type ids taken from
        // the itemType of the created items.
        await client.PostResultAsync("/api/v7/links/create", new { parentId, parentType = "ach", parentTypeId = (int)parent["itemType"]["id"], childId, childType = "ach", childTypeId = (int)child["itemType"]["id"] });
        await client.PostResultAsync("/api/v7/links/create", new { parentId, parentType = "ach", parentTypeId = (int)parent["itemType"]["id"], childId = indId, childType = "ind", childTypeId = (int)individual["itemType"]["id"] });

        var link = await client.GetResultAsync($"/api/v7/links/get?childId={childId}&parentId={parentId}&parentType=ach");
        var achievement = await client.GetResultAsync($"/api/v7/achitem/get/{parentId}");
        Assert.Equal(parentId, (int)link["parentId"]);
        Assert.Equal(childId, (int)link["childId"]);
        // The child achievement must appear only in achLinks and the individual only in indLinks,
        // one entry each.
        Assert.Equal(childId, (int)Assert.Single(achievement["achLinks"].AsArray())["id"]);
        Assert.Equal(indId, (int)Assert.Single(achievement["indLinks"].AsArray())["id"]);
    }
}
