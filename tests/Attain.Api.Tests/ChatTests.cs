/*
 * Sends chat messages, plain, streamed and with a file attached, to the chat routes. Before that,
 * PointTheChatAtAsync makes a deployment on a local AzureOpenAIStandIn server the only non-preview
 * chat deployment. The assertions expect answers that echo the user's text after "You said: ". A
 * further test covers deployment administration: an update without a key keeps the stored key, and
 * delete removes the deployment from the list.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Attain.Stubs.AzureOpenAI;

namespace Attain.Api.Tests;

/// <summary>
/// The AI chat, answered by the Azure OpenAI stand-in (stubs/AzureOpenAI) that the chat deployments are pointed at
/// through the deployment administration routes.
/// </summary>
[Collection(ProgramCollection.Name)]
public class ChatTests
{
    private readonly AttainApiFactory _factory;

    public ChatTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task A_chat_message_gets_the_model_answer_and_both_stay_in_the_session()
    {
        await using var standIn = await AzureOpenAIStandIn.StartAsync(0);
        using var client = await _factory.CreateAdministratorClientAsync();
        await PointTheChatAtAsync(client, AzureOpenAIStandIn.Address(standIn));
        // A Guid suffix keeps this text apart from messages of other tests that share the running
        // program.
        var text = $"Plan the review {Guid.NewGuid():N}";

        var answer = await ResultAsync(client.PostAsJsonAsync("/api/ai/v7/chat/chat", new { message = text }));

        Assert.Equal($"You said: {text}", (string)answer["message"]["content"]);
        var session = await ResultAsync(client.GetAsync($"/api/ai/v7/chat/session/{answer["sessionId"]}"));
        // Sequence equality checks both count and order, so the session must hold exactly the user
        // message followed by the assistant answer.
        Assert.Equal(
            new[] { ("user", text), ("assistant", $"You said: {text}") },
            session["messages"].AsArray().Select(m => ((string)m["role"], (string)m["content"])));
    }

    [Fact]
    public async Task A_chat_message_gets_the_model_answer_when_the_chat_deployment_setting_is_a_custom_name()
    {
        await using var standIn = await AzureOpenAIStandIn.StartAsync(0);
        using var client = await _factory.CreateAdministratorClientAsync();
        await PointTheChatAtAsync(client, AzureOpenAIStandIn.Address(standIn));
        // The current setting is saved first and restored in finally, because the program and its
        // settings are shared with the other tests.
        var deployment = await SystemSettings.GetAsync(client, "ref*ai-module-chat-deployment");
        // A custom deployment name in this setting must not stop the chat from reaching the
        // deployment created by PointTheChatAtAsync.
        await SystemSettings.SetAsync(client, "ref*ai-module-chat-deployment", "contoso-chat-prod");
        try
        {
            var text = $"Count the plan {Guid.NewGuid():N}";

            var answer = await ResultAsync(client.PostAsJsonAsync("/api/ai/v7/chat/chat", new { message = text }));

            // The null-conditional access makes a missing answer fail as an unequal null instead
            // of throwing.
            Assert.Equal($"You said: {text}", (string)answer?["message"]?["content"]);
        }
        finally
        {
            await SystemSettings.SetAsync(client, "ref*ai-module-chat-deployment", deployment);
        }
    }

    [Fact]
    public async Task A_streamed_chat_message_sent_as_camel_case_json_streams_the_model_answer()
    {
        await using var standIn = await AzureOpenAIStandIn.StartAsync(0);
        using var client = await _factory.CreateAdministratorClientAsync();
        await PointTheChatAtAsync(client, AzureOpenAIStandIn.Address(standIn));
        var text = $"Stream the plan {Guid.NewGuid():N}";

        // PostAsJsonAsync serializes the anonymous object with camel-case names, the JSON form
        // this route must accept.
        var response = await client.PostAsJsonAsync("/api/ai/v7/chat/stream", new { message = text });

        Assert.Contains(text, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task A_legacy_binary_word_file_streamed_with_a_message_reaches_the_model_as_an_unsupported_document()
    {
        await using var standIn = await AzureOpenAIStandIn.StartAsync(0);
        using var client = await _factory.CreateAdministratorClientAsync();
        await PointTheChatAtAsync(client, AzureOpenAIStandIn.Address(standIn));
        // The file is 512 bytes: eight fixed leading bytes followed by 504 zeros, sent with the
        // application/msword content type.
        var file = new ByteArrayContent([0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1, .. new byte[504]]);
        file.Headers.ContentType = new("application/msword");
        // The message goes as a JSON string in a form field named request, beside the file part
        // named file.
        using var form = new MultipartFormDataContent
        {
            { new StringContent($"{{\"message\":\"Read the minutes {Guid.NewGuid():N}\"}}"), "request" },
            { file, "file", "minutes.doc" }
        };

        var response = await client.PostAsync("/api/ai/v7/chat/stream", form);

        // Since the answers echo what the model was sent, finding the marker in the stream shows
        // the document part was passed on marked as unsupported.
        Assert.Contains("[Unsupported document type]", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task An_updated_deployment_keeps_its_key_when_none_is_given_and_a_deleted_one_leaves_the_list()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        // Preview true keeps this type 5 deployment out of PointTheChatAtAsync's retirement, and
        // its host is never called in this test.
        var created = await ResultAsync(client.PostAsJsonAsync("/api/ai/v7/deployment/create", new
        {
            host = "http://127.0.0.1:9/", name = $"admin-test-{Guid.NewGuid():N}", apiKey = "first-key", active = true, preview = true, type = 5
        }));
        var id = (int)created["id"];

        // An empty apiKey on update must keep the first key. The read back reports hasAPIKey true
        // but never returns the key itself.
        await client.PostAsJsonAsync($"/api/ai/v7/deployment/update/{id}", new
        {
            host = "http://127.0.0.1:10/", name = (string)created["name"], apiKey = "", active = true, preview = true, type = 5
        });
        var updated = await ResultAsync(client.GetAsync($"/api/ai/v7/deployment/get/{id}"));
        await client.DeleteAsync($"/api/ai/v7/deployment/delete/{id}");
        var list = await ResultAsync(client.GetAsync("/api/ai/v7/deployment/list"));

        Assert.Equal("http://127.0.0.1:10/", (string)updated["host"]);
        Assert.True((bool)updated["hasAPIKey"]);
        Assert.Null(updated["apiKey"]);
        Assert.DoesNotContain(list.AsArray(), d => (int)d["id"] == id);
    }

    /// <summary>
    /// The chat picks every active, non-preview chat deployment in turn: retire those, add one on the stand-in.
    /// </summary>
    internal static async Task PointTheChatAtAsync(HttpClient client, string host)
    {
        // Deployments of types 5, 6 and 7 that aren't preview are deleted whatever their active
        // flag, while preview deployments are left in place.
        foreach (var deployment in (await ResultAsync(client.GetAsync("/api/ai/v7/deployment/list"))).AsArray())
            if (!(bool)deployment["preview"] && (int)deployment["type"] is 5 or 6 or 7)
                await client.DeleteAsync($"/api/ai/v7/deployment/delete/{deployment["id"]}");
        // The new deployment is active, non-preview and of type 5, so it is the only non-preview
        // deployment of those types left for the chat to pick.
        await client.PostAsJsonAsync("/api/ai/v7/deployment/create", new
        {
            host, name = "chat-test", apiKey = "test-key", active = true, preview = false, type = 5
        });
    }

    /// <summary>
    /// Unlike the helpers of the other test classes, this one doesn't check the status. A failed
    /// call therefore shows up as a null or missing result rather than a failed status assertion.
    /// </summary>
    private static async Task<JsonNode> ResultAsync(Task<HttpResponseMessage> call)
    {
        var response = await call;
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())["result"];
    }
}
