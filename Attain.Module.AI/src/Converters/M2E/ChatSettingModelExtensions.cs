/*
 * Maps API chat setting models onto stored setting entities. The model's Tools and Converters may
 * arrive either as ready JSON strings or as objects. Both paths turn them into JSON text with
 * Newtonsoft.Json before storing, and copy every other generation parameter straight across.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Converters.M2E
{
    public static class ChatSettingModelExtensions
    {
        /// <summary>
        /// Converts a ChatSettingModel to a GAIChatSetting entity
        /// </summary>
        public static GAIChatSetting ToEntity(this ChatSettingModel model)
        {
            // A null model yields null.
            if (model == null) return null;

            // Serialize tools and converters (accept string or object)
            string toolsJson = null;
            string convertersJson = null;

            // A string is stored verbatim and assumed to already be JSON. Any other object is
            // serialized. For example, the string "[]" stays "[]", while an empty list object also
            // becomes "[]". A null value stays null.
            if (model.Tools != null)
            {
                toolsJson = model.Tools is string s ? s : JsonConvert.SerializeObject(model.Tools);
            }

            if (model.Converters != null)
            {
                convertersJson = model.Converters is string s ? s : JsonConvert.SerializeObject(model.Converters);
            }

            // Numeric parameters such as Temperature, TopP and Seed are copied unchecked, so any
            // range limits must be enforced elsewhere.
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
        /// Updates an existing GAIChatSetting entity from a ChatSettingModel
        /// </summary>
        public static void UpdateEntity(this ChatSettingModel model, GAIChatSetting entity)
        {
            // Silently does nothing if either argument is null.
            if (model == null || entity == null) return;
            
            // Serialize tools and converters (accept string or object)
            string toolsJson = null;
            string convertersJson = null;

            // Repeats the string-or-object rule from ToEntity; the two must stay in step or
            // created and updated settings will store Tools differently.
            if (model.Tools != null)
            {
                toolsJson = model.Tools is string s ? s : JsonConvert.SerializeObject(model.Tools);
            }

            if (model.Converters != null)
            {
                convertersJson = model.Converters is string s ? s : JsonConvert.SerializeObject(model.Converters);
            }
            
            // Every field except Id is overwritten, including with nulls.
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
            // A null Tools or Converters on the model clears the stored JSON rather than keeping
            // the old value.
            entity.Tools = toolsJson;
            entity.Converters = convertersJson;
        }
        
        /// <summary>
        /// Converts a collection of ChatSettingModel to a list of GAIChatSetting entities
        /// </summary>
        public static List<GAIChatSetting> ToEntity(this IEnumerable<ChatSettingModel> models)
        {
            if (models == null) return new List<GAIChatSetting>();
            
            // A null element becomes a null entry in the list.
            return models.Select(m => m.ToEntity()).ToList();
        }
    }
}
