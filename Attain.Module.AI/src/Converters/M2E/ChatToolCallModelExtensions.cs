/*
 * Maps API tool call models onto stored tool call entities for create, update and list conversion.
 * Null input gives null or an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Converters.M2E
{
    public static class ChatToolCallModelExtensions
    {
        /// <summary>
        /// Converts a ChatToolCallModel to a GAIChatToolCall entity
        /// </summary>
        public static GAIChatToolCall ToEntity(this ChatToolCallModel model)
        {
            if (model == null) return null;

            // The model's Id is written to CallId, not to an entity key.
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
        /// CallId is left unchanged, so the call keeps its identity. The other fields are
        /// overwritten, with nulls in Arguments and Result clearing the stored values.
        /// </summary>
        public static void UpdateEntity(this ChatToolCallModel model, GAIChatToolCall entity)
        {
            if (model == null || entity == null) return;

            entity.Type = model.Type ?? string.Empty;
            entity.FunctionName = model.FunctionName ?? string.Empty;
            entity.Arguments = model.Arguments;
            entity.Result = model.Result;
            entity.Duration = model.Duration;
        }

        public static List<GAIChatToolCall> ToEntity(this IEnumerable<ChatToolCallModel> models)
        {
            if (models == null) return new List<GAIChatToolCall>();

            // A null element becomes a null entry in the list.
            return models.Select(m => m.ToEntity()).ToList();
        }
    }
}
