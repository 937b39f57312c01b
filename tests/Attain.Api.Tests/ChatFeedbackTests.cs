/*
 * Posts a vote, a rating and a comment on a chat answer produced through a local
 * AzureOpenAIStandIn server, then reads them back from the session. Separately, it accepts an
 * action id the test expects to be unknown and checks the error answer.
 */
using Attain.Stubs.AzureOpenAI;

namespace Attain.Api.Tests;

/// <summary>
/// Feedback on the assistant's answers and the assistant's proposed actions (J60), the chat answered by the Azure
/// OpenAI stand-in.
/// </summary>
[Collection(ProgramCollection.Name)]
public class ChatFeedbackTests
{
    private readonly AttainApiFactory _factory;

    public ChatFeedbackTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task Feedback_on_an_answer_is_shown_with_that_answer_in_the_session()
    {
        // The server is disposed when the test ends through await using; PointTheChatAtAsync then
        // makes it the target of the chat.
        await using var standIn = await AzureOpenAIStandIn.StartAsync(0);
        using var client = await _factory.CreateAdministratorClientAsync();
        await ChatTests.PointTheChatAtAsync(client, AzureOpenAIStandIn.Address(standIn));
        var answer = await client.PostResultAsync("/api/ai/v7/chat/chat", new { message = JobApi.Unique("Rate this") });

        // The comment is sent with surrounding spaces and must come back trimmed, alongside the
        // unchanged vote and rating.
        await client.PostResultAsync($"/api/ai/v7/chat/feedback/{answer["message"]["id"]}", new { vote = 2, rating = 4, comment = " too short " });
        var session = await client.GetResultAsync($"/api/ai/v7/chat/session/{answer["sessionId"]}");

        var feedback = session["messages"].AsArray().Single(m => (string)m["role"] == "assistant")["feedback"];
        Assert.Equal((2, 4, "too short"), ((int)feedback["vote"], (int)feedback["rating"], (string)feedback["comment"]));
    }

    [Fact]
    public async Task Accepting_an_unknown_action_answers_an_error_that_names_the_action()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        // An unknown action answers status 500 with a message that carries the requested id.
        var (status, body) = await client.CallAsync(HttpMethod.Post, "/api/ai/v7/chat/action/accept/987654");

        Assert.Equal(500, status);
        Assert.Equal("Error trying to accept chat action #987654.", (string)body["message"]);
    }
}
