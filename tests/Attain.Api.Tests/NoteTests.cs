/*
 * Exercises the note routes. One test makes a note, updates it, lists it and deletes it with a
 * checksum. Another compares the default note template with the default attachment. The last
 * creates a note with an embedded file and shows the route failing when the file part is left out.
 * Each test makes its own achievement with a unique title, so the single-item checks on a note
 * list see only that test's notes, even though the program is shared.
 */
namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class NoteTests
{
    private readonly AttainApiFactory _factory;

    public NoteTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task A_note_is_created_edited_listed_on_its_achievement_and_deleted_with_its_checksum()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var achId = (int)(await client.CreateAchievementAsync(JobApi.Unique("Noted outcome")))["id"];

        var created = await client.PostResultAsync("/api/v7/note/create", new { achId, title = "Kick-off", text = "First draft" });
        var id = (int)created["id"];
        await client.PostResultAsync("/api/v7/note/update", new { id, achId, title = "Kick-off", text = "Agreed scope" });
        var listed = await client.GetResultAsync($"/api/v7/coreitem/achnotes/{achId}");

        Assert.Equal("Agreed scope", (string)Assert.Single(listed.AsArray())["text"]);

        // A made-up checksum is tried first and must be refused with 400. The later delete with
        // the real checksum succeeds, which shows this refusal left the note in place.
        var wrong = await client.CallAsync(HttpMethod.Get, $"/api/v7/note/delete/{id}?achId={achId}&checksum=00000000");
        // The test helper computes the valid checksum over the note id alone, without the
        // achievement id.
        Assert.True((bool)await client.GetResultAsync($"/api/v7/note/delete/{id}?achId={achId}&checksum={JobApi.Checksum($"{id}")}"));

        Assert.Equal(400, wrong.Status);
        Assert.Empty((await client.GetResultAsync($"/api/v7/coreitem/achnotes/{achId}")).AsArray());
    }

    [Fact]
    public async Task The_default_note_with_data_carries_the_default_attachment()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        var note = await client.GetResultAsync("/api/v7/note/defaultwithdata");
        var attachment = await client.GetResultAsync("/api/v7/attachment/default");

        Assert.Equal("", (string)note["title"]);
        Assert.Equal(attachment.ToJsonString(), note["attachment"]?.ToJsonString());
    }

    [Fact]
    public async Task A_note_with_a_file_is_kept_and_one_without_its_file_answers_the_error_message()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var achId = (int)(await client.CreateAchievementAsync(JobApi.Unique("Documented outcome")))["id"];
        // The attachment travels as a data URI holding the base64 of the file bytes: seven ASCII
        // bytes here, matching size = 7 below.
        var data = "data:text/plain;base64," + Convert.ToBase64String("minutes"u8.ToArray());

        await client.PostResultAsync("/api/v7/note/createwithdata", new
        {
            achId,
            title = "Minutes",
            text = "See the file",
            attachment = new { title = "minutes.txt", link = "minutes.txt", type = 1, size = 7, data }
        });
        // This is the same route with no attachment object. It is expected to fail with a message
        // that names the achievement.
        var missing = await client.CallAsync(HttpMethod.Post, "/api/v7/note/createwithdata", new { achId, title = "No file", text = "-" });

        Assert.Equal("Minutes", (string)Assert.Single((await client.GetResultAsync($"/api/v7/coreitem/achnotes/{achId}")).AsArray())["title"]);
        Assert.Equal(500, missing.Status);
        Assert.Equal($"Error trying to create a new note with data for achievement ${achId}.", (string)missing.Body["message"]);
    }
}
