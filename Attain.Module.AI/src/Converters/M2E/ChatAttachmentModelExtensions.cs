/*
 * Maps API attachment models onto stored attachment entities. It covers creating a new entity,
 * overwriting an existing one, and mapping a whole list.
 */
using System.Collections.Generic;
using System.Linq;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Converters.M2E
{
    public static class ChatAttachmentModelExtensions
    {
        /// <summary>
        /// Converts a ChatAttachmentModel to a GAIChatAttachment entity
        /// </summary>
        public static GAIChatAttachment ToEntity(this ChatAttachmentModel model)
        {
            // A null model yields null rather than throwing, so callers must expect a null entity.
            if (model == null) return null;
            
            // Null FileName or ContentType are stored as empty strings, while Data is passed
            // through as it is.
            return new GAIChatAttachment
            {
                Id = model.Id,
                MessageId = model.MessageId,
                FileName = model.FileName ?? string.Empty,
                ContentType = model.ContentType ?? string.Empty,
                Data = model.Data,
                Size = model.Size
            };
        }
        
        /// <summary>
        /// Updates an existing GAIChatAttachment entity from a ChatAttachmentModel
        /// </summary>
        public static void UpdateEntity(this ChatAttachmentModel model, GAIChatAttachment entity)
        {
            // Id and MessageId are never changed here, so an attachment stays bound to its
            // original message.
            if (model == null || entity == null) return;
            
            entity.FileName = model.FileName ?? string.Empty;
            entity.ContentType = model.ContentType ?? string.Empty;
            entity.Data = model.Data;
            entity.Size = model.Size;
        }
        
        /// <summary>
        /// Converts a collection of ChatAttachmentModel to a list of GAIChatAttachment entities
        /// </summary>
        public static List<GAIChatAttachment> ToEntity(this IEnumerable<ChatAttachmentModel> models)
        {
            if (models == null) return new List<GAIChatAttachment>();
            
            // A null element becomes a null entry in the list, because ToEntity returns null for
            // it.
            return models.Select(m => m.ToEntity()).ToList();
        }
    }
}
