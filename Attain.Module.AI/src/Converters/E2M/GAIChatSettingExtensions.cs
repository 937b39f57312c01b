/*
 * Converts stored chat setting entities into setting models, copying the sampling and output
 * fields unchanged. Tools and Converters are stored as JSON strings. Tools is parsed into a list
 * of available-tool models and Converters into an untyped object. Either one falls back to the raw
 * string when parsing fails, which is why both model properties are typed object. Null or empty
 * strings leave them null.
 */
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Core.Tools;
using Attain.Module.AI.Storage;
using Newtonsoft.Json;

namespace Attain.Module.AI.Converters.E2M;

public static class GAIChatSettingExtensions
{
    public static ChatSettingModel? ToModel(this GAIChatSetting? setting)
    {
        if (setting == null)
            return null;

        // Deserialize tools and converters from JSON strings
        object? toolsObj = null;
        object? convertersObj = null;

        if (!string.IsNullOrEmpty(setting.Tools))
        {
            // The bare catch swallows any parse failure, so consumers of Tools must handle either
            // a list or a string.
            try
            {
                toolsObj = JsonConvert.DeserializeObject<List<AvailableToolModel>>(setting.Tools);
            }
            catch
            {
                // If parsing fails, pass through as string
                toolsObj = setting.Tools;
            }
        }

        if (!string.IsNullOrEmpty(setting.Converters))
        {
            try
            {
                // Deserializing to object produces a Json.NET token tree, not a typed model.
                convertersObj = JsonConvert.DeserializeObject<object>(setting.Converters);
            }
            catch
            {
                // If parsing fails, pass through as string
                convertersObj = setting.Converters;
            }
        }

        return new ChatSettingModel
        {
            Id = setting.Id,
            Title = setting.Title ?? string.Empty,
            Deployment = setting.Deployment,
            Model = setting.Model,
            SystemMessage = setting.SystemMessage,
            Temperature = setting.Temperature,
            TopP = setting.TopP,
            FrequencyPenalty = setting.FrequencyPenalty,
            PresencePenalty = setting.PresencePenalty,
            LogitBiases = setting.LogitBiases,
            IncludeLogProbabilities = setting.IncludeLogProbabilities,
            TopLogProbabilityCount = setting.TopLogProbabilityCount,
            MaxOutputTokenCount = setting.MaxOutputTokenCount,
            Seed = setting.Seed,
            Tools = toolsObj,
            Converters = convertersObj
        };
    }

    /// <summary>
    /// A null sequence gives an empty list. Null elements come through as null entries.
    /// </summary>
    public static List<ChatSettingModel> ToModel(this IEnumerable<GAIChatSetting>? settings)
    {
        if (settings == null)
            return new List<ChatSettingModel>();

        return settings
            .Select(s => s.ToModel())
            .ToList();
    }
}
