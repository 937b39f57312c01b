/*
 * Drives the approval routes of an achievement through an administrator client and reads every
 * outcome back through the get routes rather than from the answers of the action calls. One test
 * agrees with a note, then checks the notes and the pending changes. The other links an owner
 * under a manager and links the achievement to that owner. It then edits the title so the change
 * waits for approval, and approves it first without a note and then with one.
 */
using System.Text.Json.Nodes;

namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class ApprovalTests
{
    private readonly AttainApiFactory _factory;

    public ApprovalTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task Agreeing_with_a_note_counts_the_agreement_and_keeps_the_note_as_an_approval_note()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var id = (int)(await client.CreateAchievementAsync(JobApi.Unique("Agreed outcome")))["id"];

        // The agreement and its note travel only in the query string of a GET, so the note text is
        // URL-encoded; the answer of this call isn't checked.
        await client.GetResultAsync($"/api/v7/achitem/agree/{id}?note=Agreed%20in%20the%20review");

        var notes = (await client.GetResultAsync($"/api/v7/coreitem/achnotes/{id}")).AsArray();
        var note = Assert.Single(notes);
        Assert.Equal("npr", (string)note["type"]["internalId"]);
        Assert.Equal("Agreed in the review", (string)note["text"]);
        // Agreeing must not leave pending changes behind, so the pending list is empty even though
        // a note was added.
        Assert.Empty((await client.GetResultAsync($"/api/v7/approve/pending/{id}")).AsArray());
    }

    [Fact]
    public async Task Changes_to_the_achievement_of_a_managed_owner_wait_for_approval_which_needs_a_note()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var manager = await client.CreateIndividualAsync("Mona", "Manager", JobApi.Unique("mona").Replace(' ', '.'), "Xy7!kLm9#pQr2w");
        var owner = await client.CreateIndividualAsync("Otto", "Owner", JobApi.Unique("otto").Replace(' ', '.'), "Xy7!kLm9#pQr2w");
        var created = await client.CreateAchievementAsync(JobApi.Unique("Managed outcome"));
        var id = (int)created["id"];
        // Individuals use type id 2 on both ends of a link. This first link makes the manager the
        // parent of the owner. The second link takes the achievement's own item type id from the
        // create answer.
        await client.PostResultAsync("/api/v7/links/create", new { parentId = (int)manager["id"], parentType = "ind", parentTypeId = 2, childId = (int)owner["id"], childType = "ind", childTypeId = 2 });
        await client.PostResultAsync("/api/v7/links/create", new { parentId = id, parentType = "ach", parentTypeId = (int)created["itemType"]["id"], childId = (int)owner["id"], childType = "ind", childTypeId = 2 });
        var achievement = await client.GetResultAsync($"/api/v7/achitem/get/{id}");
        achievement["title"] = JobApi.Unique("Managed outcome changed");
        // The achievement is read back and posted whole with only the title changed, so the update
        // carries every other field exactly as stored.
        await client.PostResultAsync("/api/v7/achitem/update", achievement);

        var pending = (await client.GetResultAsync($"/api/v7/approve/pending/{id}")).AsArray();
        Assert.Contains(pending, change => (string)change["name"] == "title");
        // Each pending change is echoed back with its history version, version, name and new
        // value, and with approveStatus 4, the same value sent as approve in both calls below.
        var fields = pending.Select(change => new
        {
            historyVersion = (int)change["historyVersion"],
            version = (int)change["version"],
            name = (string)change["name"],
            newValue = (string)change["newValue"],
            approveStatus = 4
        }).ToArray();

        // CallAsync keeps the refused answer's body for the message check below. The refusal must
        // leave the changes pending, so the call with a note still finds them to approve.
        var withoutNote = await client.CallAsync(HttpMethod.Post, $"/api/v7/achitem/approve/{id}", new { approve = 4, note = "", fields });
        await client.PostResultAsync($"/api/v7/achitem/approve/{id}", new { approve = 4, note = "Fine by me", fields });

        Assert.Equal("Saving changes requires a note.", (string)withoutNote.Body["message"]);
        Assert.Empty((await client.GetResultAsync($"/api/v7/approve/pending/{id}")).AsArray());
        var note = Assert.Single((await client.GetResultAsync($"/api/v7/coreitem/achnotes/{id}")).AsArray());
        Assert.Equal("Approved", (string)note["title"]);
    }
}
