/*
 * Settings for one chat configuration: deployment and model names, system and fixed messages, and
 * sampling and output limits. The sampling and output fields are nullable, so an unset value stays
 * distinct from zero, and LogitBiases is kept as a string.
 */
namespace Attain.Module.AI.Contract.Models;

public class ChatSettingModel
{
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Deployment { get; set; }
    public string Model { get; set; }
    public string SystemMessage { get; set; }
    public string FixedMessage { get; set; } = string.Empty;

    public float? Temperature { get; set; }
    public float? TopP { get; set; }
    public float? FrequencyPenalty { get; set; }
    public float? PresencePenalty { get; set; }
    public string LogitBiases { get; set; }
    public bool? IncludeLogProbabilities { get; set; }
    public int? TopLogProbabilityCount { get; set; }
    public int? MaxOutputTokenCount { get; set; }
    public long? Seed { get; set; }
    /// <summary>
    /// Tools and Converters are typed as object, so any shape can be stored; UserMemory starts as
    /// an empty instance rather than null.
    /// </summary>
    public object Tools { get; set; }
    public object Converters { get; set; }
    public ChatSettingUserMemoryModel UserMemory { get; set; } = new ChatSettingUserMemoryModel();
}
