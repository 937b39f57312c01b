using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace Attain.Api.Tests;

/// <summary>
/// Switches a site setting the way the administrator's settings screen does: reads the setting list through
/// <c>GET /api/v7/settings/system</c> and posts the new value of the one named by its internal reference.
/// </summary>
public static class SystemSettings
{
    public static async Task SetAsync(HttpClient administrator, string internalRef, string value)
    {
        var setting = await FindAsync(administrator, internalRef);
        var response = await administrator.PostAsJsonAsync("/api/v7/settings/system", new { id = (int)setting["id"], internalRef, value });
        Assert.Equal(200, (int)response.StatusCode);
    }

    public static async Task<string> GetAsync(HttpClient administrator, string internalRef)
        => (string)(await FindAsync(administrator, internalRef))["value"];

    private static async Task<JsonNode> FindAsync(HttpClient administrator, string internalRef)
    {
        var result = JsonNode.Parse(await administrator.GetStringAsync("/api/v7/settings/system"))["result"].AsObject();
        return result.Select(p => p.Value).OfType<JsonArray>().SelectMany(a => a)
            .First(s => s is JsonObject && (string)s["internalRef"] == internalRef);
    }
}
