using System.Collections.Generic;
using System.Linq;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Converters.M2E;

/// <summary>
/// Extension methods for converting between ChatSessionModel and GAIChatSession
/// </summary>
public static class ChatSessionModelExtensions
{
    /// <summary>
    /// Converts a ChatSessionModel to a GAIChatSession entity
    /// </summary>
    public static GAIChatSession ToEntity(this ChatSessionModel model)
    {
        if (model == null)
            return null;

        return new GAIChatSession
        {
            Id = model.Id,
            Title = model.Title ?? string.Empty,
            ParticipantId = model.ParticipantId,
            Hidden = model.Hidden
        };
    }

    /// <summary>
    /// Updates an existing entity with values from the model
    /// </summary>
    public static void UpdateEntity(this ChatSessionModel model, GAIChatSession entity)
    {
        if (model == null || entity == null)
            return;

        entity.Title = model.Title ?? string.Empty;
        entity.ParticipantId = model.ParticipantId;
        entity.Hidden = model.Hidden;
    }

    /// <summary>
    /// Converts multiple ChatSessionModels to GAIChatSession entities
    /// </summary>
    public static List<GAIChatSession> ToEntity(this IEnumerable<ChatSessionModel>? models)
    {
        if (models == null)
            return new List<GAIChatSession>();

        return models.Select(m => m.ToEntity()).ToList();
    }
}
