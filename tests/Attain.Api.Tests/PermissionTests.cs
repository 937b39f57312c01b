/*
 * Checks what an account without administrator rights may do. The administrator client sets up the
 * data. A second client then signs in as the new account through SignInAsync and acts under its
 * bearer token, and the results are read back with the administrator client. One test has an owner
 * edit and note her own achievement but be refused an indicator, and a note on an achievement she
 * is not linked to. The other checks that a plain user does not get the description of another
 * account's support ticket.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class PermissionTests
{
    /// <summary>
    /// Every individual created in this class gets this password, because SignInAsync signs in with
    /// it.
    /// </summary>
    private const string Password = "Xy7!kLm9#pQr2w";

    private readonly AttainApiFactory _factory;

    public PermissionTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task An_owner_with_the_default_licence_edits_and_notes_her_own_achievement_only_and_gets_no_indicators()
    {
        using var admin = await _factory.CreateAdministratorClientAsync();
        var login = JobApi.Unique("uma").Replace(' ', '.');
        var owner = await admin.CreateIndividualAsync("Uma", "User", login, Password);
        var own = await admin.CreateAchievementAsync(JobApi.Unique("Own outcome"));
        var others = await admin.CreateAchievementAsync(JobApi.Unique("Other outcome"));
        // Only this achievement gets the new individual as a linked child. The other stays
        // unlinked, which is the case where the note below is refused.
        await admin.PostResultAsync("/api/v7/links/create", new { parentId = (int)own["id"], parentType = "ach", parentTypeId = (int)own["itemType"]["id"], childId = (int)owner["id"], childType = "ind", childTypeId = 2 });
        using var client = await SignInAsync(login);

        var achievement = await client.GetResultAsync($"/api/v7/achitem/get/{(int)own["id"]}");
        achievement["title"] = JobApi.Unique("Own outcome edited");
        await client.PostResultAsync("/api/v7/achitem/update", achievement);
        await client.PostResultAsync("/api/v7/note/create", new { achId = (int)own["id"], title = "Progress", text = "On track" });
        var indicator = await client.CallAsync(HttpMethod.Post, "/api/v7/indicator/create", new { achId = (int)own["id"], title = "Pilot", date = "2026-11-30T00:00:00", status = new { id = 16 } });
        var otherNote = await client.CallAsync(HttpMethod.Post, "/api/v7/note/create", new { achId = (int)others["id"], title = "Progress", text = "-" });

        Assert.Equal((string)achievement["title"], (string)(await admin.GetResultAsync($"/api/v7/achitem/get/{(int)own["id"]}"))["title"]);
        Assert.Single((await admin.GetResultAsync($"/api/v7/coreitem/achnotes/{(int)own["id"]}")).AsArray());
        Assert.Equal("Security guard. Please contact the administrator.", (string)indicator.Body["message"]);
        Assert.Equal("Missing permission to create notes for this achievement.", (string)otherNote.Body["message"]);
    }

    [Fact]
    public async Task A_user_without_site_management_does_not_read_another_accounts_ticket()
    {
        using var admin = await _factory.CreateAdministratorClientAsync();
        var ticket = await admin.GetResultAsync("/api/v7/support/default");
        ticket["description"] = JobApi.Unique("The report is wrong");
        ticket["platform"] = "Firefox";
        ticket["applicationLog"] = "-";
        var id = (int)(await admin.PostResultAsync("/api/v7/support/create", ticket))["id"];
        var login = JobApi.Unique("sam").Replace(' ', '.');
        await admin.CreateIndividualAsync("Sam", "User", login, Password);
        using var user = await SignInAsync(login);

        var (_, body) = await user.CallAsync(HttpMethod.Get, $"/api/v7/support/get?id={id}");

        // The body may have no result when the read is refused, hence the null-conditional reads.
        // The assertion only requires that the ticket's description is not answered.
        Assert.NotEqual((string)ticket["description"], (string)body?["result"]?["description"]);
    }

    /// <summary>
    /// Signs in through the v1.2 route and keeps the token in the client's default headers. The
    /// caller owns and disposes of the returned client.
    /// </summary>
    private async Task<HttpClient> SignInAsync(string login)
    {
        var client = _factory.CreateClient();
        var response = await client.PostAsJsonAsync("/api/v1.2/SignIn", new { username = login, password = Password });
        var token = (string)JsonNode.Parse(await response.Content.ReadAsStringAsync())["result"]["token"];
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }
}
