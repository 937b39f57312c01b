/*
 * Maps API chat message models onto stored message entities. Unlike the other model-to-entity
 * converters, single-item null input throws instead of returning null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Converters.M2E
{
    public static class ChatMessageModelExtensions
    {
        /// <summary>
        /// Converts a ChatMessageModel to a GAIChatMessage entity
        /// </summary>
        public static GAIChatMessage ToEntity(this ChatMessageModel model)
        {
            // Throws ArgumentNullException on null, where the attachment and session converters
            // return null.
            if (model == null) throw new ArgumentNullException(nameof(model));
            
            // Role and Timestamp are taken from the model as given. A null Content becomes an
            // empty string.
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
        /// Updates an existing GAIChatMessage entity from a ChatMessageModel
        /// </summary>
        public static void UpdateEntity(this ChatMessageModel model, GAIChatMessage entity)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            if (entity == null) throw new ArgumentNullException(nameof(entity));
            
            // Only Content is overwritten. SessionId, Role and Timestamp keep their stored values,
            // so an edit cannot move a message or change its author role.
            entity.Content = model.Content ?? string.Empty;
        }
        
        /// <summary>
        /// Converts a collection of ChatMessageModel to a list of GAIChatMessage entities
        /// </summary>
        public static List<GAIChatMessage> ToEntity(this IEnumerable<ChatMessageModel> models)
        {
            if (models == null) return new List<GAIChatMessage>();
            
            // A null element makes ToEntity throw while the list is being built, so no partial
            // list is returned.
            return models.Select(m => m.ToEntity()).ToList();
        }
    }
}
