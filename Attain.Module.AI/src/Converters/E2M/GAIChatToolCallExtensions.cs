/*
 * Converts stored tool-call entities into tool-call models, mapping CallId onto the model's Id.
 * The light variants copy the same fields except Result, which stays at its default. Callers can
 * therefore choose whether tool output travels with the model.
 */
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Converters.E2M;

public static class GAIChatToolCallExtensions
{
    public static ChatToolCallModel? ToModel(this GAIChatToolCall? toolCall)
    {
        if (toolCall == null)
            return null;

        return new ChatToolCallModel
        {
            Id = toolCall.CallId,
            Type = toolCall.Type,
            FunctionName = toolCall.FunctionName,
            Arguments = toolCall.Arguments,
            Result = toolCall.Result,
            Duration = toolCall.Duration
        };
    }

    public static ChatToolCallModel? ToModelLight(this GAIChatToolCall? toolCall)
    {
        if (toolCall == null)
            return null;

        return new ChatToolCallModel
        {
            Id = toolCall.CallId,
            Type = toolCall.Type,
            FunctionName = toolCall.FunctionName,
            Arguments = toolCall.Arguments,
            Duration = toolCall.Duration
        };
    }

    /// <summary>
    /// A null sequence gives an empty list. Null elements map to null entries rather than being
    /// filtered out.
    /// </summary>
    public static List<ChatToolCallModel> ToModel(this IEnumerable<GAIChatToolCall>? toolCalls)
    {
        if (toolCalls == null)
            return new List<ChatToolCallModel>();

        return toolCalls
            .Select(t => t.ToModel())
            .ToList();
    }

    /// <summary>
    /// Same null handling as ToModel, with each element mapped through ToModelLight.
    /// </summary>
    public static List<ChatToolCallModel> ToModelLight(this IEnumerable<GAIChatToolCall>? toolCalls)
    {
        if (toolCalls == null)
            return new List<ChatToolCallModel>();

        return toolCalls
            .Select(t => t.ToModelLight())
            .ToList();
    }
}
