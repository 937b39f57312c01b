// Stands in for the Assistants routes that OpenAI 2.1.0's AssistantClient calls on its endpoint:
// POST threads/runs (a thread with its first messages and a run of an assistant), GET threads/{thread}/runs/{run}
// and GET threads/{thread}/messages. The threads and runs are kept from what is posted. No model runs: a new run
// is "queued"; the first read of it adds the assistant's answer to the thread and marks it "completed". The answer
// is a deliverable analysis read off the last user message: its first "- " line is the deliverable; the rating is
// 4 with no such line, 3 when the line has fewer than five words, else 2; the proposed change is that line with
// " by <date>" added, the date taken from an "End date: " line when there is one.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Attain.Stubs.AzureOpenAI;

internal sealed class StandInAssistants
{
    private readonly ConcurrentDictionary<string, JsonArray> _messages = new();
    private readonly ConcurrentDictionary<string, JsonObject> _runs = new();

    public void Map(WebApplication app)
    {
        app.MapPost("/threads/runs", CreateThreadAndRunAsync);
        app.MapGet("/threads/{thread}/runs/{run}", GetRun);
        app.MapGet("/threads/{thread}/messages", GetMessages);
    }

    private async Task<IResult> CreateThreadAndRunAsync(HttpRequest httpRequest)
    {
        var request = await JsonNode.ParseAsync(httpRequest.Body);
        var thread = "thread_" + Guid.NewGuid().ToString("N");
        var messages = new JsonArray();
        foreach (var message in request?["thread"]?["messages"]?.AsArray() ?? new JsonArray())
            messages.Add(Message(thread, null, (string)message?["role"] ?? "user", AzureOpenAIStandIn.TextOf(message?["content"])));
        _messages[thread] = messages;

        var run = new JsonObject
        {
            ["id"] = "run_" + Guid.NewGuid().ToString("N"),
            ["object"] = "thread.run",
            ["created_at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["thread_id"] = thread,
            ["assistant_id"] = (string)request?["assistant_id"],
            ["status"] = "queued",
            ["model"] = "stand-in",
            ["instructions"] = "",
            ["tools"] = new JsonArray(),
            ["metadata"] = new JsonObject()
        };
        _runs[(string)run["id"]] = run;
        return Results.Content(run.ToJsonString(), "application/json");
    }

    private IResult GetRun(string thread, string run)
    {
        if (!_runs.TryGetValue(run, out var found) || (string)found["thread_id"] != thread)
            return Results.NotFound();
        lock (found)
        {
            if ((string)found["status"] == "queued")
            {
                var messages = _messages[thread];
                var said = (string)messages.LastOrDefault(m => (string)m["role"] == "user")?["content"]?[0]?["text"]?["value"] ?? "";
                messages.Add(Message(thread, run, "assistant", Analysis(said).ToJsonString()));
                found["status"] = "completed";
                found["completed_at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }
            return Results.Content(found.ToJsonString(), "application/json");
        }
    }

    private IResult GetMessages(string thread, string order)
    {
        if (!_messages.TryGetValue(thread, out var messages))
            return Results.NotFound();
        var data = order == "desc" ? messages.Reverse().ToList() : messages.ToList();
        var list = new JsonObject
        {
            ["object"] = "list",
            ["data"] = new JsonArray(data.Select(m => m.DeepClone()).ToArray()),
            ["first_id"] = (string)data.FirstOrDefault()?["id"],
            ["last_id"] = (string)data.LastOrDefault()?["id"],
            ["has_more"] = false
        };
        return Results.Content(list.ToJsonString(), "application/json");
    }

    private static JsonObject Message(string thread, string run, string role, string text) => new()
    {
        ["id"] = "msg_" + Guid.NewGuid().ToString("N"),
        ["object"] = "thread.message",
        ["created_at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
        ["thread_id"] = thread,
        ["status"] = "completed",
        ["role"] = role,
        ["content"] = new JsonArray(new JsonObject
        {
            ["type"] = "text",
            ["text"] = new JsonObject { ["value"] = text, ["annotations"] = new JsonArray() }
        }),
        ["run_id"] = run,
        ["attachments"] = new JsonArray(),
        ["metadata"] = new JsonObject()
    };

    private static JsonObject Analysis(string said)
    {
        var lines = said.Split('\n').Select(l => l.Trim()).ToList();
        var deliverable = lines.FirstOrDefault(l => l.StartsWith("- "))?[2..];
        var endDate = lines.FirstOrDefault(l => l.StartsWith("End date: "))?["End date: ".Length..];
        var words = deliverable?.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length ?? 0;
        return new JsonObject
        {
            ["deliverableAnalysis"] = new JsonObject
            {
                ["originalDeliverable"] = deliverable,
                ["rating"] = deliverable is null ? 4 : words < 5 ? 3 : 2,
                ["proposedChange"] = deliverable is null ? null : $"{deliverable} by {endDate ?? "the end date"}"
            }
        };
    }
}
