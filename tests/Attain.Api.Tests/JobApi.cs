using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace Attain.Api.Tests;

/// <summary>
/// Calls of the job tests: each answer is the program's JSON (the result of an AttainResponse, or an error's
/// message), and items are made through the program's own routes as a client makes them.
/// </summary>
internal static class JobApi
{
    public static string Unique(string title) => $"{title} {Guid.NewGuid():N}";

    public static async Task<(int Status, JsonNode Body)> CallAsync(this HttpClient client, HttpMethod method, string route, object body = null)
    {
        using var request = new HttpRequestMessage(method, route);
        if (body != null)
            request.Content = JsonContent.Create(body);
        using var response = await client.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        return ((int)response.StatusCode, string.IsNullOrEmpty(text) ? null : JsonNode.Parse(text));
    }

    public static async Task<JsonNode> GetResultAsync(this HttpClient client, string route)
    {
        var (status, body) = await client.CallAsync(HttpMethod.Get, route);
        Assert.True(status == 200, $"GET {route}: {status} {body?.ToJsonString()}");
        return body["result"];
    }

    public static async Task<JsonNode> PostResultAsync(this HttpClient client, string route, object body)
    {
        var (status, answer) = await client.CallAsync(HttpMethod.Post, route, body);
        Assert.True(status == 200, $"POST {route}: {status} {answer?.ToJsonString()}");
        return answer["result"];
    }

    /// <summary>An achievement made from the default one with the given title; answers the created achievement.</summary>
    public static async Task<JsonNode> CreateAchievementAsync(this HttpClient client, string title)
    {
        var achievement = await client.GetResultAsync("/api/v7/achitem/default");
        achievement["title"] = title;
        return await client.PostResultAsync("/api/v7/achitem/create", achievement);
    }

    /// <summary>An individual made from the default one, with an account of the given login and password.</summary>
    public static async Task<JsonNode> CreateIndividualAsync(this HttpClient client, string firstName, string lastName, string login, string password)
    {
        var individual = await client.GetResultAsync("/api/v7/inditem/default");
        individual["firstName"] = firstName;
        individual["lastName"] = lastName;
        individual["linkedAccount"]["accName"] = login;
        individual["linkedAccount"]["accPassword"] = password;
        return await client.PostResultAsync("/api/v7/inditem/create", individual);
    }

    /// <summary>The checksum that a client sends with a delete request: the CRC-32 of the item's text.</summary>
    public static string Checksum(string text) => Attain.Core.Contract.Misc.Crc32.For(text);
}
