/*
 * Attaches a hyperlink and a file to a fresh achievement through the attachment routes and reads
 * both back. The hyperlink is read through the achievement's own hyperlinks list and is then
 * deleted by id and checksum. The file is read through the per-achievement listing and the
 * download route.
 */
namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class AttachmentTests
{
    private readonly AttainApiFactory _factory;

    public AttachmentTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task A_hyperlink_on_an_achievement_shows_on_it_and_is_deleted_with_its_checksum()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var achId = (int)(await client.CreateAchievementAsync(JobApi.Unique("Linked outcome")))["id"];

        var hyperlink = await client.PostResultAsync("/api/v7/attachment/hyperlink", new { itemId = achId, itemType = "ach", title = "Plan", url = "https://plan.example/q4" });
        var id = (int)hyperlink["id"];
        var shown = (await client.GetResultAsync($"/api/v7/achitem/get/{achId}"))["hyperlinks"].AsArray();

        Assert.Equal("https://plan.example/q4", (string)Assert.Single(shown)["url"]);

        // A delete whose checksum isn't derived from the attachment is refused with status 400 and
        // must leave the hyperlink in place for the real delete that follows.
        var wrong = await client.CallAsync(HttpMethod.Post, $"/api/v7/attachment/delete?id={id}&checksum=00000000");
        // The accepted checksum is JobApi.Checksum of the id, the title and the createdBy value
        // from the create answer, joined by colons; for id 12 the input reads 12:Plan: followed by
        // that createdBy value.
        await client.PostResultAsync($"/api/v7/attachment/delete?id={id}&checksum={JobApi.Checksum($"{id}:Plan:{(string)hyperlink["createdBy"]}")}", null);

        Assert.Equal(400, wrong.Status);
        Assert.Empty((await client.GetResultAsync($"/api/v7/achitem/get/{achId}"))["hyperlinks"].AsArray());
    }

    [Fact]
    public async Task A_file_uploaded_for_an_achievement_is_listed_and_downloads_its_content()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var achId = (int)(await client.CreateAchievementAsync(JobApi.Unique("Filed outcome")))["id"];
        // The content goes as a data URL whose media type, text/plain, is the one the download
        // must answer with. Size 17 is the UTF-8 byte length of the text: 9 for quarterly, 1 for
        // the space and 7 for figures.
        var data = "data:text/plain;base64," + Convert.ToBase64String("quarterly figures"u8.ToArray());

        var file = await client.PostResultAsync("/api/v7/attachment/create", new { itemId = achId, itemType = "ach", title = "figures.txt", link = "figures.txt", type = 1, size = 17, data });
        var listed = await client.GetResultAsync($"/api/v7/attachment/foraches?ids={achId}");
        // A plain GetAsync is used here because the download answers raw content with a content
        // type, not a JSON result.
        var download = await client.GetAsync($"/api/v7/attachment/download/{(int)file["id"]}");

        Assert.Equal((int)file["id"], (int)Assert.Single(listed.AsArray())["id"]);
        Assert.Equal("text/plain", download.Content.Headers.ContentType?.MediaType);
        Assert.Equal("quarterly figures", await download.Content.ReadAsStringAsync());
    }
}
