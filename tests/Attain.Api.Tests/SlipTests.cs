/*
 * Runs item jobs through the administrator client on newly created items. One test replaces an
 * achievement image and reads the not-found message of an unknown id. Another updates an
 * individual, whose account licence must survive, and adds a hyperlink. A third creates a note
 * with an inline file, reads it and deletes it.
 */
namespace Attain.Api.Tests;

/// <summary>
/// Achievement, individual, note and attachment jobs on good input and an unknown id.
/// </summary>
[Collection(ProgramCollection.Name)]
public class SlipTests
{
    /// <summary>
    /// Account password for the individual created in the edit test.
    /// </summary>
    private const string Password = "Xy7!kLm9#pQr2w";
    /// <summary>
    /// Two different PNG data URIs. The image test relies only on their being different, so that
    /// the second upload must change the stored image.
    /// </summary>
    private const string RedPixel = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR42mP4z8AAAAMBAQD3A0FDAAAAAElFTkSuQmCC";
    private const string BluePixel = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR42mNgYPgPAAEDAQA2dBFAAAAAAElFTkSuQmCC";

    private readonly AttainApiFactory _factory;

    public SlipTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task A_second_image_replaces_the_first_and_an_unknown_achievement_answers_not_found()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var achId = (int)(await client.CreateAchievementAsync(JobApi.Unique("Pictured outcome")))["id"];

        await client.PostResultAsync("/api/v7/achitem/image", new { itemId = achId, link = "red.png", data = RedPixel });
        var first = (string)(await client.GetResultAsync($"/api/v7/achitem/get/{achId}"))["image"];
        await client.PostResultAsync("/api/v7/achitem/image", new { itemId = achId, link = "blue.png", data = BluePixel });
        var second = (string)(await client.GetResultAsync($"/api/v7/achitem/get/{achId}"))["image"];
        // The id 999999 is taken to match no achievement, and the expected message names it.
        var unknown = await client.CallAsync(HttpMethod.Get, "/api/v7/achitem/get/999999");

        // PNG is sent, yet the stored image comes back as a JPEG data URI. The inequality shows
        // the second upload replaced the first.
        Assert.StartsWith("data:image/jpeg", first);
        Assert.NotEqual(first, second);
        Assert.Equal("Achievement #999999 not found.", (string)unknown.Body["message"]);
    }

    [Fact]
    public async Task An_edited_individual_keeps_its_licences_and_shows_its_hyperlink()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        // The account name is the Unique result with its spaces turned into dots.
        var id = (int)(await client.CreateIndividualAsync("Lena", "Licensed", JobApi.Unique("lena").Replace(' ', '.'), Password))["id"];

        var individual = await client.GetResultAsync($"/api/v7/inditem/get/{id}");
        var licence = (string)Assert.Single(individual["linkedAccount"]["licenses"].AsArray())["licenseName"];
        // The whole fetched individual is posted back with only the first name changed. The single
        // licence it had must still be there afterwards.
        individual["firstName"] = "Helena";
        await client.PostResultAsync("/api/v7/inditem/update", individual);
        await client.PostResultAsync("/api/v7/attachment/hyperlink", new { itemId = id, itemType = "ind", title = "Profile", url = "https://profile.example/lena" });
        var edited = await client.GetResultAsync($"/api/v7/inditem/get/{id}");

        Assert.Equal(licence, (string)Assert.Single(edited["linkedAccount"]["licenses"].AsArray())["licenseName"]);
        Assert.Equal("https://profile.example/lena", (string)Assert.Single(edited["hyperlinks"].AsArray())["url"]);
    }

    [Fact]
    public async Task A_note_made_with_a_file_is_read_with_its_file_and_deleted_with_it()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var achId = (int)(await client.CreateAchievementAsync(JobApi.Unique("Filed note outcome")))["id"];
        // The attachment is a base64 data URI of six text bytes, which matches the size field sent
        // with it.
        var data = "data:text/plain;base64," + Convert.ToBase64String("agenda"u8.ToArray());

        await client.PostResultAsync("/api/v7/note/createwithdata", new
        {
            achId, title = "Agenda", text = "Attached", attachment = new { title = "agenda.txt", link = "agenda.txt", type = 1, size = 6, data }
        });
        // The note id comes from the achievement's note list, which must hold only this note.
        var noteId = (int)Assert.Single((await client.GetResultAsync($"/api/v7/coreitem/achnotes/{achId}")).AsArray())["id"];

        Assert.Equal("agenda.txt", (string)(await client.GetResultAsync($"/api/v7/note/get/{noteId}"))["attachment"]["title"]);
        // The delete takes a checksum of the note id from JobApi.Checksum. A later read of the
        // note answers 500, not 404.
        Assert.True((bool)await client.GetResultAsync($"/api/v7/note/delete/{noteId}?achId={achId}&checksum={JobApi.Checksum($"{noteId}")}"));
        Assert.Equal(500, (await client.CallAsync(HttpMethod.Get, $"/api/v7/note/get/{noteId}")).Status);
    }
}
