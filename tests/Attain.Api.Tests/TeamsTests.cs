/*
 * Exercises the program's Teams chat and SharePoint site endpoints against a local Microsoft Graph
 * server started for each test. GraphAsync starts that server and writes the Teams and SharePoint
 * integration settings into the program's shared configuration. It also keeps a bearer token for
 * posting users, sites and messages straight into Graph. ChatAsync then creates two Graph users,
 * an achievement and a chat through the program. Messages enter through the CreateMessage route, a
 * chat WebSocket, or Graph's notification to the ChatEvents route. Results are read back through
 * GetChat or from frames received on joined sockets.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Attain.Stubs.MicrosoftIdentity;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Api.Tests;

/// <summary>
/// Teams chats (J77-J79) and SharePoint sites (J27), against the Microsoft Graph stand-in (stubs/MicrosoftIdentity) that
/// the Integrations settings are pointed at; Graph's change notifications reach the program through its test server.
/// </summary>
[Collection(ProgramCollection.Name)]
public class TeamsTests
{
    private readonly AttainApiFactory _factory;

    public TeamsTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task A_chat_takes_two_messages_without_a_Graph_id()
    {
        // Await using disposes the Graph record at the end of the test, closing its client and
        // stopping the server.
        await using var graph = await GraphAsync();
        var (client, chat, ann, _) = await ChatAsync(graph);

        // Neither call carries a Graph message id, so both previews reading back in order shows
        // that two id-less messages coexist in one chat.
        foreach (var text in new[] { "first note", "second note" })
            await CreateMessageAsync(client, chat, ann, "Ann Lee", text);

        Assert.Equal(new[] { "first note", "second note" }, await PreviewsAsync(client, chat));
    }

    [Fact]
    public async Task A_message_posted_in_Teams_reaches_the_chat_through_the_change_notification()
    {
        await using var graph = await GraphAsync();
        var (client, chat, ann, _) = await ChatAsync(graph);
        // Completes once Graph has called the notification URL with a validationToken, so the
        // message below is posted only after a subscription exists; WaitAsync throws
        // TimeoutException after 10 seconds.
        await graph.Subscribed.WaitAsync(TimeSpan.FromSeconds(10));

        // The Graph chat id is escaped because it goes into a URL path segment.
        await graph.PostAsync($"v1.0/chats/{Uri.EscapeDataString((string)chat["chatId"])}/messages",
            new { body = new { content = "Posted in Teams" }, from = new { user = new { id = ann } } });

        // PreviewsAsync reads through the program, so this confirms the notification became a
        // stored message.
        Assert.Equal(new[] { "Posted in Teams" }, await PreviewsAsync(client, chat));
    }

    [Fact]
    public async Task A_message_sent_on_the_chat_socket_is_stored_and_sent_back_to_the_chat()
    {
        await using var graph = await GraphAsync();
        var (client, chat, _, bo) = await ChatAsync(graph);
        var chatId = (string)chat["chatId"];
        using var socket = await _factory.Server.CreateWebSocketClient().ConnectAsync(new Uri("ws://localhost/ws/messaging/teams"), CancellationToken.None);

        // Joining ties this socket to the chat's Graph id; the reply to the join is read and
        // dropped so that the next receive gets the message.
        await SendAsync(socket, new { messageType = "join", chatId });
        await ReceiveAsync(socket);
        // The frame has the shape of a Graph chat message: an id, creation time, text body and a
        // sender with display name.
        await SendAsync(socket, new
        {
            messageType = "message", chatId, id = "socket-1", createdDateTime = DateTime.UtcNow,
            body = new { contentType = "text", content = "Over the socket" }, from = new { user = new { id = bo, displayName = "Bo Ek" } }
        });

        // The frame sent back uses a capitalised Preview property, unlike the camel-case preview
        // in GetChat's messages.
        Assert.Equal("Over the socket", (string)(await ReceiveAsync(socket))["Preview"]);
        Assert.Equal(new[] { "Over the socket" }, await PreviewsAsync(client, chat));
    }

    [Fact]
    public async Task Each_message_of_a_chat_reads_back_with_its_own_sender()
    {
        await using var graph = await GraphAsync();
        var (client, chat, ann, bo) = await ChatAsync(graph);
        await graph.Subscribed.WaitAsync(TimeSpan.FromSeconds(10));

        await graph.PostAsync($"v1.0/chats/{Uri.EscapeDataString((string)chat["chatId"])}/messages",
            new { body = new { content = "From Ann" }, from = new { user = new { id = ann } } });
        await CreateMessageAsync(client, chat, bo, "Bo Ek", "From Bo");

        var read = await client.GetResultAsync($"/api/messaging/v7/teams/GetChat?chatId={Uri.EscapeDataString((string)chat["chatId"])}");
        // Participants are keyed by their integer id in the program; each message refers to one
        // through participant.id, pairing every preview with its sender.
        var people = read["participants"].AsArray().ToDictionary(p => (int)p["id"], p => (string)p["displayName"]);
        // The expected order follows the order of posting: the Graph message first, then the one
        // made through CreateMessage.
        Assert.Equal(new[] { "From Ann: Ann Lee", "From Bo: Bo Ek" },
            read["messages"].AsArray().Select(m => $"{m["preview"]}: {people[(int)m["participant"]["id"]]}"));
    }

    [Fact]
    public async Task A_message_created_for_a_member_of_the_chat_answers_with_the_member_participant_id()
    {
        await using var graph = await GraphAsync();
        var (client, chat, ann, _) = await ChatAsync(graph);

        var created = await CreateMessageAsync(client, chat, ann, "Ann Lee", "Hello");

        var read = await client.GetResultAsync($"/api/messaging/v7/teams/GetChat?chatId={Uri.EscapeDataString((string)chat["chatId"])}");
        // Single throws if the display name is listed twice, so this also checks that no second
        // participant was added for an existing member.
        Assert.Equal(read["participants"].AsArray().Where(p => (string)p["displayName"] == "Ann Lee").Select(p => (int)p["id"]).Single(), (int)created["participant"]["id"]);
    }

    [Fact]
    public async Task A_message_created_in_the_program_reaches_the_sockets_joined_on_the_chat_Graph_id()
    {
        await using var graph = await GraphAsync();
        var (client, chat, ann, _) = await ChatAsync(graph);
        var sockets = new List<WebSocket>();
        // Two routes accept chat sockets; each is joined on the same Graph chat id, and its join
        // reply is drained before any message exists.
        foreach (var route in new[] { "ws/messaging/teams", "api/messaging/v7/teams/Chat" })
        {
            sockets.Add(await _factory.Server.CreateWebSocketClient().ConnectAsync(new Uri("ws://localhost/" + route), CancellationToken.None));
            // The index ^1 addresses the socket just added.
            await SendAsync(sockets[^1], new { messageType = "join", chatId = (string)chat["chatId"] });
            await ReceiveAsync(sockets[^1]);
        }

        await CreateMessageAsync(client, chat, ann, "Ann Lee", "Made in Attain");

        // Every joined socket's next frame must carry this message, whichever route it connected
        // through.
        foreach (var socket in sockets)
            Assert.Equal("Made in Attain", (string)(await ReceiveAsync(socket))["Preview"]);
    }

    [Fact]
    public async Task A_multicast_reaches_the_chat_sockets_with_its_source_and_is_refused_without_a_sign_in()
    {
        await using var graph = await GraphAsync();
        var (client, chat, _, _) = await ChatAsync(graph);
        using var socket = await _factory.Server.CreateWebSocketClient().ConnectAsync(new Uri("ws://localhost/ws/messaging/teams"), CancellationToken.None);
        await SendAsync(socket, new { messageType = "join", chatId = (string)chat["chatId"] });
        await ReceiveAsync(socket);
        // This client carries no token, so it stands for a caller who is not signed in.
        using var anonymous = _factory.CreateClient();

        // Only the status of the unauthenticated call is kept.
        var (status, _) = await anonymous.CallAsync(HttpMethod.Post, "/api/messaging/v7/teams/multicastchat",
            new { chatId = "chat-1", data = new { text = "Hello" } });
        // The signed-in call's own result is ignored; its effect is checked on the socket.
        await client.CallAsync(HttpMethod.Post, "/api/messaging/v7/teams/multicastchat",
            new { source = "front-1", chatId = (string)chat["chatId"], data = new { text = "Hello" } });

        Assert.Equal(401, status);
        // The ?[] operator yields null when @attain.meta is absent, so a missing meta object fails
        // the equality instead of throwing.
        Assert.Equal("front-1", (string)(await ReceiveAsync(socket))["@attain.meta"]?["source"]);
    }

    [Fact]
    public async Task The_SharePoint_extension_lists_the_sites_page_by_page_and_the_subsites_of_a_site()
    {
        await using var graph = await GraphAsync();
        var configuration = _factory.Services.GetRequiredService<IConfiguration>();
        // A page size of 1 makes each of the three sites a page of its own, so all three appearing
        // below needs every page to be fetched. The value stays in the shared configuration
        // afterwards.
        configuration["Integrations:SharePoint:SitesPageSize"] = "1";
        var projects = await graph.PostAsync("v1.0/sites", new { displayName = "Projects", webUrl = "https://contoso.example/sites/Projects" });
        // This site has a parent that is none of the posted sites, yet it still belongs in the
        // full site list.
        await graph.PostAsync("v1.0/sites", new { displayName = "Archive", webUrl = "https://contoso.example/sites/Archive", parentId = "elsewhere" });
        // Design is a child of Projects, so it appears in both the full list and the subsites of
        // Projects.
        await graph.PostAsync("v1.0/sites", new { displayName = "Design", webUrl = "https://contoso.example/sites/Projects/Design", parentId = (string)projects["id"] });
        using var client = await _factory.CreateAdministratorClientAsync();

        // A select of sites lists every site; a select of a site id, as below, lists that site's
        // subsites.
        var sites = await client.PostResultAsync("/api/v7/attachment/extension?id=SharePointAttachments&select=sites", null);
        var subsites = await client.PostResultAsync($"/api/v7/attachment/extension?id=SharePointAttachments&select={projects["id"]}", null);

        // Distinct and Order make the check about which sites appear, not how often or in what
        // order.
        Assert.Equal(new[] { "Archive", "Design", "Projects" }, sites["value"].AsArray().Select(s => (string)s["displayName"]).Distinct().Order());
        // The subsites of Projects read back as Projects itself plus Design, without Archive.
        Assert.Equal(new[] { "Design", "Projects" }, subsites["value"].AsArray().Select(s => (string)s["displayName"]).Order());
    }

    /// <summary>
    /// The stand-in, with Teams and SharePoint pointed at it, and an app token of its own to post what Graph holds.
    /// </summary>
    private async Task<Graph> GraphAsync()
    {
        // Creating a client makes the factory start the program; the client is disposed at once
        // because only the server and its services are used.
        _factory.CreateClient().Dispose();
        // The watch wraps the test server's in-memory handler, so Graph's calls to the program
        // reach it without a network socket.
        var watch = new SubscriptionWatch(_factory.Server.CreateHandler());
        var app = await MicrosoftIdentityStandIn.StartAsync(0, watch);
        var address = MicrosoftIdentityStandIn.Address(app);
        var configuration = _factory.Services.GetRequiredService<IConfiguration>();
        // These values go into the program's live IConfiguration, so later tests in the collection
        // see them as well.
        foreach (var part in new[] { "Teams", "SharePoint" })
        {
            configuration[$"Integrations:{part}:ClientId"] = "attain";
            configuration[$"Integrations:{part}:ClientToken"] = "secret";
            configuration[$"Integrations:{part}:TenantId"] = "contoso";
            configuration[$"Integrations:{part}:GraphBaseUrl"] = address + "v1.0/";
            configuration[$"Integrations:{part}:LoginBaseUrl"] = address;
        }
        // The notification URL uses the localhost host, which the watch handler routes to the
        // in-memory program.
        configuration["Integrations:Teams:NotificationUrl"] = "http://localhost/api/messaging/v7/teams/ChatEvents";

        var client = new HttpClient { BaseAddress = new Uri(address) };
        // A client-credentials token request under the tenant path; this token is used only to
        // post data straight into Graph.
        var token = await client.PostAsync("contoso/oauth2/v2.0/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["client_id"] = "tests", ["client_secret"] = "secret", ["grant_type"] = "client_credentials"
        }));
        // Every later call on this client, through Graph.PostAsync, sends this bearer token.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)JsonNode.Parse(await token.Content.ReadAsStringAsync())["access_token"]);
        // The record gets the watch's task, which completes on the first validation call, for
        // tests that must await the subscription.
        return new Graph(app, client, watch.Subscribed.Task);
    }

    /// <summary>A chat on a new achievement between two new Graph users (Ann Lee, Bo Ek); answers it with their ids.</summary>
    private async Task<(HttpClient Client, JsonNode Chat, string Ann, string Bo)> ChatAsync(Graph graph)
    {
        // Returns an administrator client that the caller owns along with the chat.
        var client = await _factory.CreateAdministratorClientAsync();
        var ann = (string)(await graph.PostAsync("v1.0/users", new { displayName = "Ann Lee", userPrincipalName = $"ann-{Guid.NewGuid():N}@contoso.example" }))["id"];
        var bo = (string)(await graph.PostAsync("v1.0/users", new { displayName = "Bo Ek", userPrincipalName = $"bo-{Guid.NewGuid():N}@contoso.example" }))["id"];
        // The chat is created on this achievement, so a new one is made for each chat.
        var achId = (int)(await client.CreateAchievementAsync(JobApi.Unique("Chatted outcome")))["id"];

        var created = await client.PostResultAsync("/api/messaging/v7/teams/CreateChat", new
        {
            achievementId = achId, title = "Plan review",
            participants = new[] { new { userId = ann, displayName = "Ann Lee" }, new { userId = bo, displayName = "Bo Ek" } }
        });
        // The chat node carries both a program id, which CreateMessageAsync sends as teamsChatId,
        // and a Graph chatId, which GetChat and the sockets use.
        return (client, created["chat"], ann, bo);
    }

    /// <summary>
    /// The content is an empty JSON object; the preview is the text that later reads and socket
    /// frames are compared on.
    /// </summary>
    private static Task<JsonNode> CreateMessageAsync(HttpClient client, JsonNode chat, string userId, string displayName, string preview) =>
        client.PostResultAsync("/api/messaging/v7/teams/CreateMessage", new
        {
            teamsChatId = (int)chat["id"], content = "{}", preview, createdAt = DateTime.UtcNow,
            participant = new { userId, displayName }
        });

    /// <summary>
    /// Returns the previews in the order GetChat lists the messages.
    /// </summary>
    private static async Task<string[]> PreviewsAsync(HttpClient client, JsonNode chat)
    {
        var read = await client.GetResultAsync($"/api/messaging/v7/teams/GetChat?chatId={Uri.EscapeDataString((string)chat["chatId"])}");
        return read["messages"].AsArray().Select(m => (string)m["preview"]).ToArray();
    }

    /// <summary>
    /// Each frame is sent as one complete text message of serialized JSON.
    /// </summary>
    private static Task SendAsync(WebSocket socket, object frame) =>
        socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(frame), WebSocketMessageType.Text, true, CancellationToken.None);

    private static async Task<JsonNode> ReceiveAsync(WebSocket socket)
    {
        // Parses only the bytes of a single receive; the 10-second token makes a missing frame
        // fail the test instead of hanging it.
        var buffer = new byte[64 * 1024];
        var received = await socket.ReceiveAsync(buffer, new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
        return JsonNode.Parse(Encoding.UTF8.GetString(buffer, 0, received.Count));
    }

    private sealed record Graph(WebApplication App, HttpClient Client, Task Subscribed) : IAsyncDisposable
    {
        public async Task<JsonNode> PostAsync(string route, object body)
        {
            var response = await Client.PostAsJsonAsync(route, body);
            var text = await response.Content.ReadAsStringAsync();
            // On failure, the assertion message carries the route, status and body.
            Assert.True(response.IsSuccessStatusCode, $"POST {route}: {(int)response.StatusCode} {text}");
            return JsonNode.Parse(text);
        }

        public async ValueTask DisposeAsync()
        {
            // The client is disposed before the server it talks to is stopped.
            Client.Dispose();
            await App.DisposeAsync();
        }
    }

    /// <summary>Hands Graph's calls to the program, and tells when Graph has checked a notification URL to subscribe.</summary>
    private sealed class SubscriptionWatch(HttpMessageHandler program) : DelegatingHandler(program)
    {
        /// <summary>
        /// The task completes on the first validation call and then stays complete.
        /// </summary>
        public TaskCompletionSource Subscribed { get; } = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The request is forwarded first, so the program's answer is returned unchanged
            // whatever the check below finds.
            var response = await base.SendAsync(request, cancellationToken);
            // Graph's subscription handshake calls the notification URL with a validationToken
            // query parameter. TrySetResult ignores any later validation calls instead of
            // throwing.
            if (request.RequestUri.Query.Contains("validationToken"))
                Subscribed.TrySetResult();
            return response;
        }
    }
}
