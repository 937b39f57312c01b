/*
 * Saves, reads, lists and deletes the account's own notification rules, and reads the settings of
 * a single rule through the communication setting routes. Saves send scope and action as ids,
 * while the answers name them as text. The tests check both that text and the stored values. Each
 * call must answer 200, and the helper returns the result member of the body.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace Attain.Api.Tests;

/// <summary>
/// The account's own notification rules (communication module, /api/communication/v7/setting/...).
/// </summary>
[Collection(ProgramCollection.Name)]
public class CommunicationSettingTests
{
    private readonly AttainApiFactory _factory;

    public CommunicationSettingTests(AttainApiFactory factory) => _factory = factory;

    private static async Task<JsonNode> ResultAsync(HttpResponseMessage response)
    {
        Assert.Equal(200, (int)response.StatusCode);
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())["result"];
    }

    [Fact]
    public async Task A_custom_rule_is_saved_read_back_listed_among_the_rules_and_deleted()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        // Scope 3 reads back as Custom Rule and actionId 2 as Mute Push Notification. Ranges is a
        // list of pairs, here the single pair [1,0].
        var saved = await ResultAsync(await client.PostAsJsonAsync("/api/communication/v7/setting/save",
            new { scope = 3, ruleId = 1, actionId = 2, mute = true, scheduleId = 1, timeframeId = 1, ranges = new[] { new[] { 1, 0 } } }));
        var id = (int)saved["id"];

        Assert.Equal("Custom Rule", (string)saved["scope"]);
        Assert.Equal("Mute Push Notification", (string)saved["action"]);
        var read = await ResultAsync(await client.GetAsync($"/api/communication/v7/setting/get?id={id}"));
        Assert.True((bool)read["mute"]);
        Assert.Contains((await ResultAsync(await client.GetAsync("/api/communication/v7/setting/list"))).AsArray(), s => (int)s["id"] == id);
        Assert.Contains((await ResultAsync(await client.GetAsync("/api/communication/v7/setting/rules"))).AsArray(),
            r => (int)r["id"] == id && (string)r["scope"] == "Custom Rule");

        // Delete takes the id in the route and again in the body with its scope, and answers true.
        // Afterwards get answers a null result rather than an error status.
        Assert.True((bool)await ResultAsync(await client.PostAsJsonAsync($"/api/communication/v7/setting/delete/{id}", new { id, scope = 3 })));
        Assert.Null(await ResultAsync(await client.GetAsync($"/api/communication/v7/setting/get?id={id}")));
    }

    [Fact]
    public async Task The_rule_settings_of_a_custom_rule_show_its_chosen_range_and_mute()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var saved = await ResultAsync(await client.PostAsJsonAsync("/api/communication/v7/setting/save",
            new { scope = 3, ruleId = 1, actionId = 1, mute = true, ranges = new[] { new[] { 1, 0 } } }));

        var settings = (await ResultAsync(await client.GetAsync($"/api/communication/v7/setting/rule/{(int)saved["id"]}?actionId=1"))).AsArray();

        // The range pairs come back serialized as one JSON string, and the mute flag as the string
        // 1.
        Assert.Equal("[[1,0]]", (string)settings.Single(s => (string)s["internalRef"] == "com-acc*range")["value"]);
        Assert.Equal("1", (string)settings.Single(s => (string)s["internalRef"] == "com-acc*mute")["value"]);
    }

    [Fact]
    public async Task The_rule_settings_for_an_action_that_is_not_an_active_communication_action_have_no_method()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        // Rule 1 asked with actionId 999, an id the test treats as no active communication action,
        // still answers its settings, with the method unset and no option selected.
        var settings = (await ResultAsync(await client.GetAsync("/api/communication/v7/setting/rule/1?actionId=999"))).AsArray();

        var method = settings.Single(s => (string)s["internalRef"] == "com-acc*method");
        Assert.Null(method["value"]);
        Assert.DoesNotContain(method["options"].AsArray(), o => (bool)o["selected"]);
    }

    [Fact]
    public async Task Every_notification_rule_is_titled_by_its_condition_or_its_event_type()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        var rules = (await ResultAsync(await client.GetAsync("/api/communication/v7/setting/rules"))).AsArray();

        Assert.NotEmpty(rules);
        // Rules of every scope are checked against the bare prefix "When ", and only System Rule
        // entries must also carry a non-empty eventType.
        Assert.All(rules, r => Assert.NotEqual("When ", (string)r["title"]));
        Assert.All(rules.Where(r => (string)r["scope"] == "System Rule"), r => Assert.False(string.IsNullOrEmpty((string)r["eventType"])));
    }
}
