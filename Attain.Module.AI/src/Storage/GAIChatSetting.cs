/*
 * Describes one chat configuration: the deployment and optional model to call, the system message,
 * optional sampling and output controls, and JSON text for logit biases, tools and converters. The
 * numeric and boolean controls are nullable, so each can be left unset rather than being forced to
 * zero or false. Changes are versioned: GetRecordId gives the key to the base, and OnCreateHistory
 * copies all fifteen value fields into a GAIChatSettingHistory row.
 */
using System.ComponentModel.DataAnnotations;
using Attain.Storage.Contract;

namespace Attain.Module.AI.Storage
{
    /// <summary>
    /// Represents user-configurable settings for the AI chat interface.
    /// </summary>
    public class GAIChatSetting : SharedVersionableWithHistory<GAIChatSettingHistory, int>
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
        /// The deployment name being used by this session (e.g., gpt-4.1-pool-1).
        /// </summary>
        public string Deployment { get; set; }
        
        /// <summary>
        /// The optional underlying model identifier when the deployment exposes multiple models.
        /// </summary>
        public string? Model { get; set; }
        
        /// <summary>
        /// System message/prompt for the AI assistant.
        /// </summary>
        public string SystemMessage { get; set; }
        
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
        public string LogitBiases { get; set; }
        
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
        /// Each converter has a type and options.
        /// </summary>
        public string? Converters { get; set; }

        /// <summary>
        /// Returns the integer ID of the object.
        /// </summary>
        public override int GetRecordId()
        {
            return this.Id;
        }

        /// <summary>
        /// Called when creating a historical record.
        /// </summary>
        /// <param name="history">The history record to be updated</param>
        protected override void OnCreateHistory(GAIChatSettingHistory history)
        {
            // Copies each value field one to one and leaves only Id out. A field added to both
            // this class and GAIChatSettingHistory also needs a line here; without one, its
            // history column keeps its default of null.
            history.Title = this.Title;
            // Deployment is a non-nullable string here but nullable in the history type, so the
            // assignment needs no conversion.
            history.Deployment = this.Deployment;
            history.Model = this.Model;
            history.SystemMessage = this.SystemMessage;
            // The seeded default row (Id 1) sets only Title, Deployment, Model and SystemMessage.
            // Its snapshot therefore carries null in this and every other sampling, output, tool
            // and converter column.
            history.Temperature = this.Temperature;
            history.TopP = this.TopP;
            history.FrequencyPenalty = this.FrequencyPenalty;
            history.PresencePenalty = this.PresencePenalty;
            // The JSON values are copied as text; nothing here parses or checks them.
            history.LogitBiases = this.LogitBiases;
            history.IncludeLogProbabilities = this.IncludeLogProbabilities;
            history.TopLogProbabilityCount = this.TopLogProbabilityCount;
            history.MaxOutputTokenCount = this.MaxOutputTokenCount;
            history.Seed = this.Seed;
            history.Tools = this.Tools;
            history.Converters = this.Converters;
        }
    }
}
