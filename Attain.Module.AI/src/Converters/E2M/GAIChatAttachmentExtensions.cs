/*
 * Converts stored attachment entities into API models in four shapes. The full shapes carry the
 * Data payload and the light shapes leave it out. The parsed shapes add the extracted text, token
 * count, summary, chunk and image metadata. Each single-item method returns null for null input,
 * and each list method returns an empty list for null.
 */
using System.Collections.Generic;
using System.Linq;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Converters.E2M
{
    public static class GAIChatAttachmentExtensions
    {
        /// <summary>
        /// Converts a GAIChatAttachment entity to a ChatAttachmentModel
        /// </summary>
        public static ChatAttachmentModel ToModel(this GAIChatAttachment attachment)
        {
            // A null attachment yields null.
            if (attachment == null) return null;
            
            // Null FileName and ContentType come back as empty strings, matching how the
            // model-to-entity converter stores them.
            return new ChatAttachmentModel
            {
                Id = attachment.Id,
                MessageId = attachment.MessageId,
                FileName = attachment.FileName ?? string.Empty,
                ContentType = attachment.ContentType ?? string.Empty,
                Data = attachment.Data,
                Size = attachment.Size
            };
        }

        /// <summary>
        /// Same as ToModel but Data is not set, so the model carries metadata and Size without the
        /// file bytes. This suits listings where the payload is not needed.
        /// </summary>
        public static ChatAttachmentModel ToModelLight(this GAIChatAttachment attachment)
        {
            if (attachment == null) return null;

            return new ChatAttachmentModel
            {
                Id = attachment.Id,
                MessageId = attachment.MessageId,
                FileName = attachment.FileName ?? string.Empty,
                ContentType = attachment.ContentType ?? string.Empty,
                Size = attachment.Size
            };
        }

        /// <summary>
        /// Converts a GAIChatAttachment entity to a ChatAttachmentParsedModel
        /// </summary>
        public static ChatAttachmentParsedModel ToParsedModel(this GAIChatAttachment attachment)
        {
            // A null attachment yields null.
            if (attachment == null) return null;

            // Carries both the raw Data and the parsed results, so it is the heaviest shape.
            return new ChatAttachmentParsedModel
            {
                Id = attachment.Id,
                MessageId = attachment.MessageId,
                FileName = attachment.FileName ?? string.Empty,
                ContentType = attachment.ContentType ?? string.Empty,
                Data = attachment.Data,
                Size = attachment.Size,
                // Parsed content and metadata
                ParsedContent = attachment.ParsedContent,
                TokenCount = attachment.TokenCount,
                ContentSummary = attachment.ContentSummary,
                ChunksMetadata = attachment.ChunksMetadata,
                ParsedAt = attachment.ParsedAt.AsUtc(),
                // Image extraction data
                ExtractedImageCount = attachment.ExtractedImageCount,
                ImagesIncludedInContext = attachment.ImagesIncludedInContext,
                ImageMetadata = attachment.ImageMetadata
            };
        }

        /// <summary>
        /// Omits Data but still includes ParsedContent and all metadata, so the extracted text is
        /// available without the original bytes.
        /// </summary>
        public static ChatAttachmentParsedModel ToParsedModelLight(this GAIChatAttachment attachment)
        {
            if (attachment == null) return null;

            return new ChatAttachmentParsedModel
            {
                Id = attachment.Id,
                MessageId = attachment.MessageId,
                FileName = attachment.FileName ?? string.Empty,
                ContentType = attachment.ContentType ?? string.Empty,
                Size = attachment.Size,
                // Parsed content and metadata
                ParsedContent = attachment.ParsedContent,
                TokenCount = attachment.TokenCount,
                ContentSummary = attachment.ContentSummary,
                ChunksMetadata = attachment.ChunksMetadata,
                ParsedAt = attachment.ParsedAt.AsUtc(),
                // Image extraction data
                ExtractedImageCount = attachment.ExtractedImageCount,
                ImagesIncludedInContext = attachment.ImagesIncludedInContext,
                ImageMetadata = attachment.ImageMetadata
            };
        }

        /// <summary>
        /// Converts a collection of GAIChatAttachment entities to a list of ChatAttachmentModel
        /// </summary>
        public static List<ChatAttachmentModel> ToModel(this IEnumerable<GAIChatAttachment> attachments)
        {
            // Null entries in the source become null entries in the result.
            if (attachments == null) return new List<ChatAttachmentModel>();
            
            return attachments.Select(a => a.ToModel()).ToList();
        }

        public static List<ChatAttachmentModel> ToModelLight(this IEnumerable<GAIChatAttachment> attachments)
        {
            // Null input gives an empty list. Otherwise each element is mapped with ToModelLight.
            if (attachments == null) return new List<ChatAttachmentModel>();

            return attachments.Select(a => a.ToModelLight()).ToList();
        }

        /// <summary>
        /// Converts a collection of GAIChatAttachment entities to a list of ChatAttachmentParsedModel
        /// </summary>
        public static List<ChatAttachmentParsedModel> ToParsedModel(this IEnumerable<GAIChatAttachment> attachments)
        {
            // Null input gives an empty list. Otherwise each element is mapped with ToParsedModel.
            if (attachments == null) return new List<ChatAttachmentParsedModel>();
            
            return attachments.Select(a => a.ToParsedModel()).ToList();
        }

        public static List<ChatAttachmentParsedModel> ToParsedModelLight(this IEnumerable<GAIChatAttachment> attachments)
        {
            // Null input gives an empty list. Otherwise each element is mapped with
            // ToParsedModelLight.
            if (attachments == null) return new List<ChatAttachmentParsedModel>();

            return attachments.Select(a => a.ToParsedModelLight()).ToList();
        }
    }
}
