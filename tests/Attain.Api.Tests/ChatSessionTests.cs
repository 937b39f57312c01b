/*
 * Creates, renames, hides and deletes a chat session, and creates and updates a chat setting,
 * checking each change through the read routes. Every call must answer 200, and the helper unwraps
 * the result member of the JSON body.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace Attain.Api.Tests;

/// <summary>
/// Chat sessions and chat settings of the AI module; no chat completion is made (that needs an AI server).
/// </summary>
[Collection(ProgramCollection.Name)]
public class ChatSessionTests
{
    private readonly AttainApiFactory _factory;

    public ChatSessionTests(AttainApiFactory factory) => _factory = factory;

    private static async Task<JsonNode> ResultAsync(HttpResponseMessage response)
    {
        Assert.Equal(200, (int)response.StatusCode);
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())["result"];
    }

    [Fact]
    public async Task A_chat_session_is_created_renamed_hidden_and_deleted()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        // The session is created for userId 1 through query parameters with an empty body, and
        // must then be the latest session returned for the signed-in client.
        var created = await ResultAsync(await client.PostAsync("/api/ai/v7/chat/create?title=Plan%20the%20quarter&userId=1", null));
        var id = (int)created["id"];
        Assert.Equal(id, (int)(await ResultAsync(await client.GetAsync("/api/ai/v7/chat/latest")))["id"]);

        // The id is sent both in the route and in the body next to the new title.
        await ResultAsync(await client.PostAsJsonAsync($"/api/ai/v7/chat/title/{id}", new { id, title = "Plan the next quarter" }));
        // Hiding is done with show=false in the query, and the session is read back with hidden
        // true.
        await ResultAsync(await client.PostAsync($"/api/ai/v7/chat/toggle/{id}?show=false", null));

        var session = await ResultAsync(await client.GetAsync($"/api/ai/v7/chat/session/{id}"));
        Assert.Equal("Plan the next quarter", (string)session["title"]);
        Assert.True((bool)session["hidden"]);
        // A hidden session drops out of the default history but stays in the history asked with
        // includeHidden=true. After delete it is gone from both.
        Assert.DoesNotContain((await ResultAsync(await client.GetAsync("/api/ai/v7/chat/history?userId=1"))).AsArray(), s => (int)s["id"] == id);
        Assert.Contains((await ResultAsync(await client.GetAsync("/api/ai/v7/chat/history?userId=1&includeHidden=true"))).AsArray(), s => (int)s["id"] == id);

        Assert.True((bool)await ResultAsync(await client.DeleteAsync($"/api/ai/v7/chat/delete/{id}")));
        Assert.DoesNotContain((await ResultAsync(await client.GetAsync("/api/ai/v7/chat/history?userId=1&includeHidden=true"))).AsArray(), s => (int)s["id"] == id);
    }

    [Fact]
    public async Task A_chat_setting_is_created_and_updated()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var created = await ResultAsync(await client.PostAsJsonAsync("/api/ai/v7/chatsetting/create",
            new { title = "Brief answers", deployment = "gpt-4.1", model = "gpt-4.1", systemMessage = "Be brief.", temperature = 0.2 }));
        var id = (int)created["id"];

        await ResultAsync(await client.PostAsJsonAsync($"/api/ai/v7/chatsetting/update/{id}",
            new { id, title = "Very brief answers", deployment = "gpt-4.1", model = "gpt-4.1", systemMessage = "Be very brief.", temperature = 0.5 }));

        var read = await ResultAsync(await client.GetAsync($"/api/ai/v7/chatsetting/get/{id}"));
        Assert.Equal("Very brief answers", (string)read["title"]);
        Assert.Equal("Be very brief.", (string)read["systemMessage"]);
        // The temperature is compared to 3 decimal places, so the stored floating value needn't
        // equal 0.5 exactly.
        Assert.Equal(0.5, (double)read["temperature"], 3);
    }
}
