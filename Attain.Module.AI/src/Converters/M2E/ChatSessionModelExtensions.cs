/*
 * Maps API chat session models onto stored session entities for create, update and list
 * conversion. Null input gives null or an empty list rather than an exception.
 */
using System.Collections.Generic;
using System.Linq;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Converters.M2E
{
    public static class ChatSessionModelExtensions
    {
        /// <summary>
        /// Converts a ChatSessionModel to a GAIChatSession entity
        /// </summary>
        public static GAIChatSession ToEntity(this ChatSessionModel model)
        {
            if (model == null) return null;
            
            // Only Id, Title, ParticipantId and Hidden are set. IndLinks and other related data
            // are not populated here.
            return new GAIChatSession
            {
                Id = model.Id,
                Title = model.Title ?? string.Empty,
                ParticipantId = model.ParticipantId,
                Hidden = model.Hidden
            };
        }
        
        /// <summary>
        /// Updates an existing GAIChatSession entity from a ChatSessionModel
        /// </summary>
        public static void UpdateEntity(this ChatSessionModel model, GAIChatSession entity)
        {
            // Silently does nothing if either argument is null.
            if (model == null || entity == null) return;
            
            entity.Title = model.Title ?? string.Empty;
            // Reassigning ParticipantId changes which account matches
            // ChatSessionAccess.AccessibleTo for this session.
            entity.ParticipantId = model.ParticipantId;
            entity.Hidden = model.Hidden;
        }
        
        /// <summary>
        /// Converts a collection of ChatSessionModel to a list of GAIChatSession entities
        /// </summary>
        public static List<GAIChatSession> ToEntity(this IEnumerable<ChatSessionModel> models)
        {
            if (models == null) return new List<GAIChatSession>();
            
            return models.Select(m => m.ToEntity()).ToList();
        }
    }
}
