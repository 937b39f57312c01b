using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;
using OpenAI.Chat;
using DocumentAttachment = Attain.Module.AI.Storage.GAIChatAttachment;

namespace Attain.Module.AI.Converters.M2E
{
    /// <summary>
    /// Provides extension methods for converting between ChatAttachmentModel and ChatAttachment.
    /// </summary>
    public static class ChatAttachmentModelExtensions
    {
        /// <summary>
        /// Converts a ChatAttachmentModel to a ChatAttachment entity.
        /// </summary>
        public static DocumentAttachment ToEntity(this ChatAttachmentModel model)
        {
            if (model == null)
                return null;

            return new DocumentAttachment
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
        /// Updates an existing ChatAttachment entity with data from the ChatAttachmentModel.
        /// </summary>
        public static void UpdateEntity(this ChatAttachmentModel model, DocumentAttachment entity)
        {
            if (model == null || entity == null)
                return;

            entity.FileName = model.FileName ?? string.Empty;
            entity.ContentType = model.ContentType ?? string.Empty;
            entity.Data = model.Data;
            entity.Size = model.Size;
        }

        /// <summary>
        /// Converts a collection of ChatAttachmentModel objects to a list of ChatAttachment entities.
        /// </summary>
        public static List<DocumentAttachment> ToEntity(this IEnumerable<ChatAttachmentModel> models)
        {
            if (models == null)
                return new List<DocumentAttachment>();

            return models.Select(m => m.ToEntity()).ToList();
        }
    }
}
