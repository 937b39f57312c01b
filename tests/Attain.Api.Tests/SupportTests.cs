/*
 * Takes a support ticket through its lifecycle as the administrator. It fetches the default ticket
 * JSON, fills in description, platform and log, and creates the ticket. It then finds the ticket
 * in a page of the list with status title New, deletes it by id with a checksum, and reads it
 * back.
 */
namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class SupportTests
{
    private readonly AttainApiFactory _factory;

    public SupportTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task A_support_ticket_made_from_the_default_is_listed_and_deleted_with_its_checksum()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var ticket = await client.GetResultAsync("/api/v7/support/default");
        ticket["description"] = JobApi.Unique("The export does nothing");
        ticket["platform"] = "Firefox";
        ticket["applicationLog"] = "-";

        var id = (int)(await client.PostResultAsync("/api/v7/support/create", ticket))["id"];
        // The list is paged; the new ticket has to fall within the first 50 entries for Single
        // below to find it.
        var listed = (await client.PostResultAsync("/api/v7/support/list", new { skip = 0, take = 50 })).AsArray();

        Assert.Equal("New", (string)listed.Single(t => (int)t["id"] == id)["statusData"]["title"]);
        // The checksum is computed from the id as text, and the delete route answers a boolean
        // result.
        Assert.True((bool)await client.GetResultAsync($"/api/v7/support/delete/{id}?checksum={JobApi.Checksum($"{id}")}"));
        // Get still answers for a deleted id, and a null description is what this test takes to
        // mean the ticket is gone.
        Assert.Null((await client.GetResultAsync($"/api/v7/support/get?id={id}"))["description"]);
    }
}
