/*
 * Copies chat settings from a ChatSettingModel into a GAIChatSetting row, either as a new entity
 * or onto an existing one. Both paths turn Tools and Converters into JSON text in the same way and
 * copy the other generation fields straight across. A null model returns null or makes no change,
 * as does a null entity in the update, and a null list gives an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;
using Newtonsoft.Json;

namespace Attain.Module.AI.Converters.M2E;

/// <summary>
/// Extension methods for converting between ChatSettingModel and GAIChatSetting
/// </summary>
public static class ChatSettingModelExtensions
{
    /// <summary>
    /// Converts a ChatSettingModel to a GAIChatSetting entity
    /// </summary>
    public static GAIChatSetting ToEntity(this ChatSettingModel model)
    {
        if (model == null)
            return null;

        string? toolsJson = null;
        if (model.Tools != null)
        {
            // A value that is already a string is stored as it is, because serializing it again
            // would wrap it in quotes. Any other object, such as a list, is serialized to JSON
            // text.
            toolsJson = model.Tools as string ?? JsonConvert.SerializeObject(model.Tools);
        }

        string? convertersJson = null;
        // Converters follow the same rule as Tools: a string is kept, other objects are
        // serialized, and null stays null.
        if (model.Converters != null)
        {
            convertersJson = model.Converters as string ?? JsonConvert.SerializeObject(model.Converters);
        }

        return new GAIChatSetting
        {
            Id = model.Id,
            Title = model.Title,
            Deployment = model.Deployment,
            Model = model.Model,
            SystemMessage = model.SystemMessage,
            Temperature = model.Temperature,
            TopP = model.TopP,
            FrequencyPenalty = model.FrequencyPenalty,
            PresencePenalty = model.PresencePenalty,
            LogitBiases = model.LogitBiases,
            IncludeLogProbabilities = model.IncludeLogProbabilities,
            TopLogProbabilityCount = model.TopLogProbabilityCount,
            MaxOutputTokenCount = model.MaxOutputTokenCount,
            Seed = model.Seed,
            Tools = toolsJson,
            Converters = convertersJson
        };
    }

    /// <summary>
    /// Updates an existing entity with values from the model
    /// </summary>
    public static void UpdateEntity(this ChatSettingModel model, GAIChatSetting entity)
    {
        if (model == null || entity == null)
            return;

        // Both values are encoded before any field is set, so an exception from SerializeObject
        // leaves the entity unchanged.
        string? toolsJson = null;
        if (model.Tools != null)
        {
            toolsJson = model.Tools as string ?? JsonConvert.SerializeObject(model.Tools);
        }

        string? convertersJson = null;
        if (model.Converters != null)
        {
            convertersJson = model.Converters as string ?? JsonConvert.SerializeObject(model.Converters);
        }

        // Every field is overwritten, including with null, so a model whose Tools is null clears
        // the stored Tools. Id is never touched.
        entity.Title = model.Title;
        entity.Deployment = model.Deployment;
        entity.Model = model.Model;
        entity.SystemMessage = model.SystemMessage;
        entity.Temperature = model.Temperature;
        entity.TopP = model.TopP;
        entity.FrequencyPenalty = model.FrequencyPenalty;
        entity.PresencePenalty = model.PresencePenalty;
        entity.LogitBiases = model.LogitBiases;
        entity.IncludeLogProbabilities = model.IncludeLogProbabilities;
        entity.TopLogProbabilityCount = model.TopLogProbabilityCount;
        entity.MaxOutputTokenCount = model.MaxOutputTokenCount;
        entity.Seed = model.Seed;
        entity.Tools = toolsJson;
        entity.Converters = convertersJson;
    }

    /// <summary>
    /// Converts multiple ChatSettingModels to GAIChatSetting entities
    /// </summary>
    public static List<GAIChatSetting> ToEntity(this IEnumerable<ChatSettingModel>? models)
    {
        if (models == null)
            return new List<GAIChatSetting>();

        // A null model inside the list comes back as a null entry, because ToEntity returns null
        // for it.
        return models.Select(m => m.ToEntity()).ToList();
    }
}
