using System;
using System.Collections.Generic;
using System.Linq;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Converters.M2E;

/// <summary>
/// Extension methods for converting between ChatToolCallModel and GAIChatToolCall
/// </summary>
public static class ChatToolCallModelExtensions
{
    /// <summary>
    /// Converts a ChatToolCallModel to a GAIChatToolCall entity
    /// </summary>
    public static GAIChatToolCall ToEntity(this ChatToolCallModel model)
    {
        if (model == null)
            return null;

        return new GAIChatToolCall
        {
            CallId = model.Id,
            Type = model.Type ?? string.Empty,
            FunctionName = model.FunctionName ?? string.Empty,
            Arguments = model.Arguments,
            Result = model.Result,
            Duration = model.Duration
        };
    }

    /// <summary>
    /// Updates an existing entity with values from the model
    /// </summary>
    public static void UpdateEntity(this ChatToolCallModel model, GAIChatToolCall entity)
    {
        if (model == null || entity == null)
            return;

        entity.Type = model.Type ?? string.Empty;
        entity.FunctionName = model.FunctionName ?? string.Empty;
        entity.Arguments = model.Arguments;
        entity.Result = model.Result;
        entity.Duration = model.Duration;
    }

    /// <summary>
    /// Converts multiple ChatToolCallModels to GAIChatToolCall entities
    /// </summary>
    public static List<GAIChatToolCall> ToEntity(this IEnumerable<ChatToolCallModel>? models)
    {
        if (models == null)
            return new List<GAIChatToolCall>();

        return models.Select(m => m.ToEntity()).ToList();
    }
}
