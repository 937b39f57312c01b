/*
 * Takes one indicator of a fresh achievement through create, read, update and delete. It checks
 * that status 17 reads back titled Completed and that a delete needs the right checksum.
 */
namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class IndicatorTests
{
    private readonly AttainApiFactory _factory;

    public IndicatorTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task An_indicator_is_created_read_with_its_status_updated_and_removed_from_its_achievement()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var achId = (int)(await client.CreateAchievementAsync(JobApi.Unique("Measured outcome")))["id"];

        var created = await client.PostResultAsync("/api/v7/indicator/create", new { achId, title = "Pilot live", date = "2026-11-30T00:00:00", status = new { id = 16 } });
        var id = (int)created["id"];
        var read = await client.GetResultAsync($"/api/v7/indicator/get/{id}");
        read["title"] = "Pilot live in two sites";
        // The status is replaced by an object holding only its id, and the update then reads back
        // the status's title.
        read["status"] = new System.Text.Json.Nodes.JsonObject { ["id"] = 17 };
        await client.PostResultAsync("/api/v7/indicator/update", read);
        var updated = await client.GetResultAsync($"/api/v7/indicator/get/{id}");

        Assert.Equal(achId, (int)read["achId"]);
        Assert.Equal("Pilot live in two sites", (string)updated["title"]);
        Assert.Equal("Completed", (string)updated["status"]["title"]);

        // CallAsync does not assert 200, so the refused delete's status can be checked.
        var wrong = await client.CallAsync(HttpMethod.Post, $"/api/v7/indicator/delete/{id}?achId={achId}&checksum=00000000");
        // The checksum is the CRC-32 of the indicator id and the status id set by the update,
        // joined by a colon; for indicator 12 that is the CRC-32 of "12:17".
        await client.PostResultAsync($"/api/v7/indicator/delete/{id}?achId={achId}&checksum={JobApi.Checksum($"{id}:17")}", null);

        Assert.Equal(400, wrong.Status);
        Assert.Empty((await client.GetResultAsync($"/api/v7/achitem/get/{achId}"))["indicators"].AsArray());
    }
}
