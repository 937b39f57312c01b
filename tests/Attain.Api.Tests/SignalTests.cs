/*
 * Creates an achievement and evaluates it into a risk signal, then either explains the signal or
 * moves it to another status. The explanation test starts AzureOpenAIStandIn with port 0 and saves
 * its address as the AI endpoint before any signal call. Its assertions rely on the answer echoing
 * the prompt: a fixed prefix, then the prompt text that holds the signal type line.
 */
using Attain.Stubs.AzureOpenAI;

namespace Attain.Api.Tests;

/// <summary>
/// Risk signals of an achievement; the smart explanation is answered by the Azure OpenAI stand-in (stubs/AzureOpenAI)
/// that the AI module's endpoint setting is pointed at.
/// </summary>
[Collection(ProgramCollection.Name)]
public class SignalTests
{
    private readonly AttainApiFactory _factory;

    public SignalTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task An_evaluated_achievement_answers_its_signal_and_the_signal_is_explained_from_the_prompt()
    {
        await using var standIn = await AzureOpenAIStandIn.StartAsync(0);
        using var client = await _factory.CreateAdministratorClientAsync();
        await SystemSettings.SetAsync(client, "ref*ai-module-endpoint", AzureOpenAIStandIn.Address(standIn));
        var achId = (int)(await client.CreateAchievementAsync(JobApi.Unique("Unowned outcome")))["id"];

        var signal = await client.PostResultAsync($"/api/v7/signal/evaluate/{achId}", null);
        // The explain call passes force=true. The title of the evaluated signal's type must appear
        // in the echoed prompt as a line ending in a newline.
        var explained = await client.PostResultAsync($"/api/v7/signal/explain/{(int)signal["id"]}?force=true", null);

        Assert.Equal(achId, (int)signal["refItemId"]);
        Assert.StartsWith("You said: ", (string)explained["explanation"]);
        Assert.Contains($"Signal type: {(string)signal["type"]["title"]}\n", (string)explained["explanation"]);
    }

    [Fact]
    public async Task A_signal_moved_to_the_resolved_status_is_no_longer_active()
    {
        using var client = await _factory.CreateAdministratorClientAsync();
        var achId = (int)(await client.CreateAchievementAsync(JobApi.Unique("Unowned outcome")))["id"];
        var signal = await client.PostResultAsync($"/api/v7/signal/evaluate/{achId}", null);

        var resolved = await client.PostResultAsync($"/api/v7/signal/status/{(int)signal["id"]}?statusRef=38", null);

        Assert.Equal("Resolved", (string)resolved["status"]["title"]);
        // The returned status must both carry the Resolved title and be marked inactive.
        Assert.False((bool)resolved["status"]["active"]);
    }
}
