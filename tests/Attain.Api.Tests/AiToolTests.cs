using System.Text.Json.Nodes;
using Attain.Stubs.AzureOpenAI;

namespace Attain.Api.Tests;

/// <summary>
/// The quality advice of the deliverable assistant and the chat tools, answered by the Azure OpenAI stand-in
/// (stubs/AzureOpenAI): its assistant rates the first deliverable, and "CALL &lt;tool&gt; &lt;json&gt;" makes it call a tool.
/// </summary>
[Collection(ProgramCollection.Name)]
public class AiToolTests
{
    private readonly AttainApiFactory _factory;

    public AiToolTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task Advice_stores_a_rating_that_get_shows_and_apply_writes_its_proposed_deliverable()
    {
        await using var standIn = await AzureOpenAIStandIn.StartAsync(0);
        using var client = await _factory.CreateAdministratorClientAsync();
        await SystemSettings.SetAsync(client, "ref*ai-module-endpoint", AzureOpenAIStandIn.Address(standIn));
        await SystemSettings.SetAsync(client, "ref*ai-module-deliverable-assistant", "asst_quality");
        var id = await CreateAchievementWithDeliverableAsync(client, JobApi.Unique("Advised outcome"));

        await client.PostResultAsync($"/api/ai/v7/rating/advise/{id}?factor=1", null);
        var stored = await client.GetResultAsync($"/api/ai/v7/rating/get/{id}?factor=1");
        // apply receives the rating object just read with get, so its proposed change is what gets
        // written into the first deliverable.
        Assert.True((bool)await client.PostResultAsync("/api/ai/v7/rating/apply", stored));
        var applied = await client.GetResultAsync($"/api/v7/achitem/get/{id}");

        Assert.Equal(3, (int)stored["rating"]);
        Assert.StartsWith("Portal live by ", (string)stored["assessment"]["proposedChange"]);
        Assert.Equal((string)stored["assessment"]["proposedChange"], (string)applied["deliverables"][0]["description"]);
        // A second get after apply must read 5 instead of the 3 stored before, so the rating has
        // to follow the rewritten deliverable.
        Assert.Equal(5, (int)(await client.GetResultAsync($"/api/ai/v7/rating/get/{id}?factor=1"))["rating"]);
    }

    [Fact]
    public async Task A_chat_turn_calling_get_achievement_detail_answers_with_its_notes_deliverables_and_targets()
    {
        await using var standIn = await AzureOpenAIStandIn.StartAsync(0);
        using var client = await _factory.CreateAdministratorClientAsync();
        await ChatTests.PointTheChatAtAsync(client, AzureOpenAIStandIn.Address(standIn));
        var id = await CreateAchievementWithDeliverableAsync(client, JobApi.Unique("Detailed outcome"));
        await client.PostResultAsync("/api/v7/note/create", new { achId = id, title = "Kick-off", text = "Scope agreed" });

        // The doubled braces become single braces in the interpolated string, giving the JSON
        // arguments of the tool call.
        var detail = (await ToolAnswerAsync(client, $"CALL get_achievement_detail {{\"ids\":[{id}],\"include\":[\"notes\",\"deliverables\"]}}"))[0];

        // Keys in the tool results are PascalCase (Text, Description, TargetsTotal), unlike the
        // camelCase of the REST answers.
        Assert.Equal("Scope agreed", (string)detail["notes"][0]["Text"]);
        Assert.Equal("Portal live", (string)detail["deliverables"][0]["Description"]);
        Assert.Equal(1, (int)detail["deliverables"][0]["TargetsTotal"]);
        Assert.Equal("Users", (string)detail["deliverables"][0]["Targets"][0]["Label"]);
    }

    [Fact]
    public async Task A_chat_turn_calling_query_records_answers_with_the_achievement_listing()
    {
        await using var standIn = await AzureOpenAIStandIn.StartAsync(0);
        using var client = await _factory.CreateAdministratorClientAsync();
        await ChatTests.PointTheChatAtAsync(client, AzureOpenAIStandIn.Address(standIn));
        var title = JobApi.Unique("Listed outcome");
        await client.CreateAchievementAsync(title);

        var rows = await ToolAnswerAsync(client, "CALL query_records {\"entity\":\"achievements\"}");

        // Contains is used instead of Single because the listing can also hold achievements
        // created by other tests.
        Assert.Contains(rows.AsArray(), r => (string)r["title"] == title);
    }

    /// <summary>An achievement whose one deliverable, "Portal live", has a numeric target "Users" of 100.</summary>
    private static async Task<int> CreateAchievementWithDeliverableAsync(HttpClient client, string title)
    {
        var achievement = await client.GetResultAsync("/api/v7/achitem/default");
        achievement["title"] = title;
        achievement["deliverables"][0]["description"] = "Portal live";
        // The targets array replaces whatever the default deliverable held with this single
        // target.
        achievement["deliverables"][0]["targets"] = new JsonArray(new JsonObject
        {
            ["label"] = "Users", ["value"] = "100", ["formattedValue"] = "100", ["uniqueId"] = Guid.NewGuid(),
            ["itemType"] = new JsonObject { ["id"] = 15 }, ["condition"] = new JsonObject { ["id"] = 1 }
        });
        return (int)(await client.PostResultAsync("/api/v7/achitem/create", achievement))["id"];
    }

    /// <summary>The "results" of the tool result that the stand-in's answer repeats after "The tool said: ".</summary>
    private static async Task<JsonNode> ToolAnswerAsync(HttpClient client, string message)
    {
        // The chat reply's content is plain text, so the JSON after the prefix is cut out and
        // parsed on its own.
        var content = (string)(await client.PostResultAsync("/api/ai/v7/chat/chat", new { message }))["message"]["content"];
        Assert.StartsWith("The tool said: ", content);
        return JsonNode.Parse(content["The tool said: ".Length..])["results"];
    }
}
