/*
 * Links a ServiceNow project to a fresh achievement by pointing the running program's
 * configuration at a one-route HTTP server on a loopback socket. It then reads the linked object,
 * its history and its action links through the hub routes. The server must be running and the base
 * URL set before the create call. Both are taken back in the finally right after that call, so the
 * later Get, history and action calls run without the server.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Attain.Api.Tests;

/// <summary>
/// Hub (integrated-system) objects of an achievement. A ServiceNow project is read from the instance that
/// Integrations:ServiceNow:BaseUrl names; here that is a small answering socket on 127.0.0.1 that the test points the
/// program's configuration at for its own duration.
/// </summary>
[Collection(ProgramCollection.Name)]
public class HubObjectTests
{
    private readonly AttainApiFactory _factory;

    public HubObjectTests(AttainApiFactory factory) => _factory = factory;

    /// <summary>
    /// Answers every connection with the same project JSON. It reads until the blank line that ends
    /// the request headers and ignores any request body. It then sends a 200 with Content-Length
    /// and Connection: close, so the client stops after one response. One connection is served at a
    /// time until the token is cancelled.
    /// </summary>
    private static async Task ServeProjectAsync(TcpListener listener, CancellationToken token)
    {
        var body = Encoding.UTF8.GetBytes("""
            {"result":{"short_description":"Roll out the hub","execution_type":"waterfall","state":"2","status":"green","sys_created_by":"pm",
             "sys_created_on":"2026-01-01 10:00:00","risk":"low","number":"PRJ0042","phase":"plan","end_date":"2027-01-01 00:00:00"}}
            """);
        while (!token.IsCancellationRequested)
        {
            using var socket = await listener.AcceptSocketAsync(token);
            var buffer = new byte[8192];
            var request = "";
            while (!request.Contains("\r\n\r\n"))
                request += Encoding.ASCII.GetString(buffer, 0, await socket.ReceiveAsync(buffer, token));
            var head = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
            await socket.SendAsync(head.Concat(body).ToArray(), token);
        }
    }

    [Fact]
    public async Task A_project_linked_to_an_achievement_shows_with_its_history_and_takes_actions()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var achievement = JsonNode.Parse(await client.GetStringAsync("/api/v7/AchItem/default"))["result"];
        achievement["title"] = "Hub linked outcome";
        var achId = (int)JsonNode.Parse(await (await client.PostAsJsonAsync("/api/v7/AchItem/create", achievement)).Content.ReadAsStringAsync())["result"]["id"];

        // Port 0 lets the operating system pick a free port, which LocalEndpoint then reports for
        // the base URL.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using var stop = new CancellationTokenSource();
        var server = ServeProjectAsync(listener, stop.Token);
        // This is the running program's own configuration, so setting the key here changes the
        // ServiceNow address that the create call uses.
        var configuration = _factory.Services.GetRequiredService<IHostApplicationBuilder>().Configuration;
        configuration["Integrations:ServiceNow:BaseUrl"] = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        JsonNode created;
        try
        {
            created = JsonNode.Parse(await (await client.PostAsJsonAsync("/api/hub/v7/object/Create", new
            {
                sourceRef = "ServiceNowProjects",
                achId,
                url = "https://acme.service-now.com/pm_project.do?sysparm_projid=4a4b4c4d4e4f40414243444546474849"
            })).Content.ReadAsStringAsync())["result"];
        }
        finally
        {
            configuration["Integrations:ServiceNow:BaseUrl"] = null;
            stop.Cancel();
            listener.Stop();
        }
        var id = (int)created["id"];
        Assert.Equal("Roll out the hub", (string)created["title"]);

        var linked = await client.GetFromJsonAsync<JsonNode>($"/api/hub/v7/object/Get?id={id}&sourceRef=ServiceNowProjects&achId={achId}");
        // The first synchronized field carries the project's number from the served JSON.
        Assert.Equal("PRJ0042", (string)linked["result"]["synchronizedFields"][0]["value"]);
        var history = (await client.GetFromJsonAsync<JsonNode>($"/api/hub/v7/object/history/{id}?sourceRef=ServiceNowProjects"))["result"].AsArray();
        Assert.Contains(history, h => (bool)h["created"]);

        // Action 1, once linked to the object, must appear among its actions. Unlinking it answers
        // true and leaves the actions list empty.
        var action = (await client.GetFromJsonAsync<JsonNode>($"/api/hub/v7/action/link/1?itemId={id}"))["result"];
        var withAction = await client.GetFromJsonAsync<JsonNode>($"/api/hub/v7/object/Get?id={id}&sourceRef=ServiceNowProjects&achId={achId}");
        Assert.Contains(withAction["result"]["actions"].AsArray(), a => (int)a["id"] == (int)action["id"]);
        Assert.True((bool)(await client.GetFromJsonAsync<JsonNode>($"/api/hub/v7/action/unlink/1?itemId={id}"))["result"]);
        var withoutAction = await client.GetFromJsonAsync<JsonNode>($"/api/hub/v7/object/Get?id={id}&sourceRef=ServiceNowProjects&achId={achId}");
        Assert.Empty(withoutAction["result"]["actions"].AsArray());
    }
}
