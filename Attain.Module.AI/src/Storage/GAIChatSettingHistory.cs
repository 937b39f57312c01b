/*
 * Snapshot row for a GAIChatSetting change, with one column of the same type for each value field
 * of the setting, except that Deployment, SystemMessage and LogitBiases become nullable strings.
 * The setting's OnCreateHistory fills every column from the live record, so a null here means the
 * setting held null at that moment. The ranges given in the property comments are not enforced by
 * anything in this type.
 */
using System.ComponentModel.DataAnnotations;
using Attain.Storage.Contract;

namespace Attain.Module.AI.Storage
{
    /// <summary>
    /// Historical record for GAIChatSetting changes.
    /// </summary>
    public class GAIChatSettingHistory : SharedHistory<int>
    {
        /// <summary>
        /// Unique identifier for the settings record.
        /// </summary>
        public int Id { get; set; }
        
        /// <summary>
        /// Title for the settings.
        /// </summary>
        public string? Title { get; set; }
        
        /// <summary>
        /// The deployment name used by this session.
        /// </summary>
        public string? Deployment { get; set; }
        
        /// <summary>
        /// The optional underlying model identifier for the deployment.
        /// </summary>
        public string? Model { get; set; }
        
        /// <summary>
        /// System message/prompt for the AI assistant.
        /// </summary>
        public string? SystemMessage { get; set; }
        
        /// <summary>
        /// Controls randomness: Lower values are more deterministic (0.0-1.0).
        /// </summary>
        public float? Temperature { get; set; }
        
        /// <summary>
        /// Nucleus sampling: Alternative to temperature (0.0-1.0).
        /// </summary>
        public float? TopP { get; set; }
        
        /// <summary>
        /// Reduces repetition of tokens (0.0-2.0).
        /// </summary>
        public float? FrequencyPenalty { get; set; }
        
        /// <summary>
        /// Reduces repetition of topics (0.0-2.0).
        /// </summary>
        public float? PresencePenalty { get; set; }
        
        /// <summary>
        /// JSON string containing token bias values.
        /// </summary>
        public string? LogitBiases { get; set; }
        
        /// <summary>
        /// Whether to include log probabilities in the response.
        /// </summary>
        public bool? IncludeLogProbabilities { get; set; }
        
        /// <summary>
        /// Number of top log probabilities to return (0-20).
        /// </summary>
        public int? TopLogProbabilityCount { get; set; }
        
        /// <summary>
        /// Maximum number of tokens in the response.
        /// </summary>
        public int? MaxOutputTokenCount { get; set; }
        
        /// <summary>
        /// Seed for deterministic responses (when supported).
        /// </summary>
        public long? Seed { get; set; }
        
        /// <summary>
        /// JSON string containing tool definitions.
        /// </summary>
        public string? Tools { get; set; }

        /// <summary>
        /// JSON string containing converter definitions.
        /// </summary>
        public string? Converters { get; set; }

        /// <summary>
        /// Sets the integer ID of the object.
        /// </summary>
        public override void SetRecordId(int id)
        {
            // Assigns only Id; the value columns are filled separately by the setting's
            // OnCreateHistory.
            this.Id = id;
        }
    }
}
