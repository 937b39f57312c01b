using System;
using System.Collections.Generic;
using System.Linq;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Converters.M2E;

/// <summary>
/// Extension methods for converting between ChatMessageModel and GAIChatMessage
/// </summary>
public static class ChatMessageModelExtensions
{
    /// <summary>
    /// Converts a ChatMessageModel to a GAIChatMessage entity
    /// </summary>
    public static GAIChatMessage ToEntity(this ChatMessageModel model)
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));

        return new GAIChatMessage
        {
            Id = model.Id,
            SessionId = model.SessionId,
            Role = model.Role,
            Content = model.Content ?? string.Empty,
            Timestamp = model.Timestamp
        };
    }

    /// <summary>
    /// Updates an existing entity with values from the model
    /// </summary>
    public static void UpdateEntity(this ChatMessageModel model, GAIChatMessage entity)
    {
        if (model == null)
            throw new ArgumentNullException(nameof(model));
        if (entity == null)
            throw new ArgumentNullException(nameof(entity));

        entity.Content = model.Content ?? string.Empty;
    }

    /// <summary>
    /// Converts multiple ChatMessageModels to GAIChatMessage entities
    /// </summary>
    public static List<GAIChatMessage> ToEntity(this IEnumerable<ChatMessageModel>? models)
    {
        if (models == null)
            return new List<GAIChatMessage>();

        return models.Select(m => m.ToEntity()).ToList();
    }
}
