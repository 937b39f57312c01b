// Stands in for the Azure OpenAI service: answers POST /openai/deployments/{deployment}/chat/completions
// (the route Azure.AI.OpenAI 2.1.0 calls) with a well-formed chat.completion, or with SSE chat.completion.chunk
// events ending in "data: [DONE]" when the request asks to stream. No model runs: the assistant message is
// "You said: <last user message>", the token counts are worked out from the text lengths (4 characters a token).
// A last user message "CALL <tool> <json arguments>" is answered with that tool call; the turn after the tool's
// result is answered "The tool said: <result>".
// Also answers the Assistants routes that OpenAI 2.1.0's AssistantClient calls on its endpoint (StandInAssistants).
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Attain.Stubs.AzureOpenAI;

public static class AzureOpenAIStandIn
{
    /// <summary>Starts the stand-in on 127.0.0.1:<paramref name="port"/> (0: a free port; see <see cref="Address"/>).</summary>
    public static async Task<WebApplication> StartAsync(int port)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();
        app.MapPost("/openai/deployments/{deployment}/chat/completions", CompleteAsync);
        new StandInAssistants().Map(app);
        await app.StartAsync();
        return app;
    }

    /// <summary>The address the started stand-in listens on, e.g. http://127.0.0.1:41234/ .</summary>
    public static string Address(WebApplication app) =>
        app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/') + "/";

    private static async Task CompleteAsync(HttpContext context, string deployment)
    {
        var request = await JsonNode.ParseAsync(context.Request.Body);
        var messages = request?["messages"]?.AsArray() ?? new JsonArray();
        var lastUser = messages.LastOrDefault(m => (string)m?["role"] == "user");
        var last = messages.LastOrDefault();
        var toolCalls = (string)last?["role"] == "tool" ? null : ToolCalls(TextOf(lastUser?["content"]));
        var answer = toolCalls is not null ? null
            : (string)last?["role"] == "tool" ? "The tool said: " + TextOf(last["content"])
            : "You said: " + TextOf(lastUser?["content"]);
        var finishReason = toolCalls is null ? "stop" : "tool_calls";

        var promptTokens = messages.Sum(m => Tokens(TextOf(m?["content"])));
        var completionTokens = Tokens(answer ?? toolCalls.ToJsonString());
        var usage = new JsonObject
        {
            ["prompt_tokens"] = promptTokens,
            ["completion_tokens"] = completionTokens,
            ["total_tokens"] = promptTokens + completionTokens
        };
        var id = "chatcmpl-" + Guid.NewGuid().ToString("N");
        var created = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        if (request?["stream"]?.GetValue<bool>() == true)
        {
            context.Response.ContentType = "text/event-stream";
            await WriteEventAsync(context, Chunk(id, created, deployment, Message(answer, toolCalls), null));
            await WriteEventAsync(context, Chunk(id, created, deployment, new JsonObject(), finishReason));
            if (request["stream_options"]?["include_usage"]?.GetValue<bool>() == true)
            {
                var usageChunk = Chunk(id, created, deployment, null, null);
                usageChunk["usage"] = usage;
                await WriteEventAsync(context, usageChunk);
            }
            await context.Response.WriteAsync("data: [DONE]\n\n");
            return;
        }

        var completion = new JsonObject
        {
            ["id"] = id,
            ["object"] = "chat.completion",
            ["created"] = created,
            ["model"] = deployment,
            ["choices"] = new JsonArray(new JsonObject
            {
                ["index"] = 0,
                ["message"] = Message(answer, toolCalls),
                ["logprobs"] = null,
                ["finish_reason"] = finishReason
            }),
            ["usage"] = usage
        };
        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(completion.ToJsonString());
    }

    /// <summary>The assistant message: the answer, or the tool calls (tool_calls only when there are some).</summary>
    private static JsonObject Message(string answer, JsonArray toolCalls)
    {
        var message = new JsonObject { ["role"] = "assistant", ["content"] = answer };
        if (toolCalls is not null)
            message["tool_calls"] = toolCalls;
        return message;
    }

    /// <summary>The tool call that "CALL <tool> <json arguments>" asks for (arguments "{}" when none), else null.</summary>
    private static JsonArray ToolCalls(string said)
    {
        var parts = said.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 2 || parts[0] != "CALL")
            return null;
        return new JsonArray(new JsonObject
        {
            ["index"] = 0,
            ["id"] = "call_" + Guid.NewGuid().ToString("N"),
            ["type"] = "function",
            ["function"] = new JsonObject { ["name"] = parts[1], ["arguments"] = parts.Length > 2 ? parts[2] : "{}" }
        });
    }

    private static JsonObject Chunk(string id, long created, string model, JsonObject delta, string finishReason) => new()
    {
        ["id"] = id,
        ["object"] = "chat.completion.chunk",
        ["created"] = created,
        ["model"] = model,
        ["choices"] = delta is null
            ? new JsonArray()
            : new JsonArray(new JsonObject { ["index"] = 0, ["delta"] = delta, ["logprobs"] = null, ["finish_reason"] = finishReason })
    };

    private static async Task WriteEventAsync(HttpContext context, JsonObject data)
    {
        await context.Response.WriteAsync("data: " + data.ToJsonString() + "\n\n");
        await context.Response.Body.FlushAsync();
    }

    /// <summary>The text of a message content: a string, or the text parts of a content-part array.</summary>
    internal static string TextOf(JsonNode content) => content switch
    {
        null => string.Empty,
        JsonValue value => value.GetValueKind() == JsonValueKind.String ? (string)value : value.ToJsonString(),
        JsonArray parts => string.Join("\n", parts.Where(p => (string)p?["type"] == "text").Select(p => (string)p["text"])),
        _ => content.ToJsonString()
    };

    internal static int Tokens(string text) => (text.Length + 3) / 4;
}
