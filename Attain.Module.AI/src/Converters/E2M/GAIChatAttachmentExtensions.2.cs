using System.Collections.Generic;
using System.Linq;
using Attain.Module.AI.Contract.Models;
using Attain.Module.AI.Storage;

namespace Attain.Module.AI.Converters.E2M;

/// <summary>
/// Extension methods for converting between GAIChatAttachment and ChatAttachmentModel
/// </summary>
public static class GAIChatAttachmentExtensions
{
    /// <summary>
    /// Converts a GAIChatAttachment entity to a ChatAttachmentModel (with Data field)
    /// </summary>
    public static ChatAttachmentModel ToModel(this GAIChatAttachment attachment)
    {
        if (attachment == null)
            return null;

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
    /// Converts a GAIChatAttachment entity to a lightweight ChatAttachmentModel (without Data field)
    /// </summary>
    public static ChatAttachmentModel ToModelLight(this GAIChatAttachment attachment)
    {
        if (attachment == null)
            return null;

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
        if (attachment == null)
            return null;

        return new ChatAttachmentParsedModel
        {
            Id = attachment.Id,
            MessageId = attachment.MessageId,
            FileName = attachment.FileName ?? string.Empty,
            ContentType = attachment.ContentType ?? string.Empty,
            Data = attachment.Data,
            Size = attachment.Size,
            ParsedContent = attachment.ParsedContent,
            TokenCount = attachment.TokenCount,
            ContentSummary = attachment.ContentSummary,
            ChunksMetadata = attachment.ChunksMetadata,
            ParsedAt = attachment.ParsedAt,
            ExtractedImageCount = attachment.ExtractedImageCount,
            ImagesIncludedInContext = attachment.ImagesIncludedInContext,
            ImageMetadata = attachment.ImageMetadata
        };
    }

    /// <summary>
    /// Converts a GAIChatAttachment entity to a lightweight ChatAttachmentParsedModel (without Data field)
    /// </summary>
    public static ChatAttachmentParsedModel ToParsedModelLight(this GAIChatAttachment attachment)
    {
        if (attachment == null)
            return null;

        return new ChatAttachmentParsedModel
        {
            Id = attachment.Id,
            MessageId = attachment.MessageId,
            FileName = attachment.FileName ?? string.Empty,
            ContentType = attachment.ContentType ?? string.Empty,
            Size = attachment.Size,
            ParsedContent = attachment.ParsedContent,
            TokenCount = attachment.TokenCount,
            ContentSummary = attachment.ContentSummary,
            ChunksMetadata = attachment.ChunksMetadata,
            ParsedAt = attachment.ParsedAt,
            ExtractedImageCount = attachment.ExtractedImageCount,
            ImagesIncludedInContext = attachment.ImagesIncludedInContext,
            ImageMetadata = attachment.ImageMetadata
        };
    }

    /// <summary>
    /// Converts multiple GAIChatAttachment entities to ChatAttachmentModels
    /// </summary>
    public static List<ChatAttachmentModel> ToModel(this IEnumerable<GAIChatAttachment> attachments)
    {
        if (attachments == null)
            return new List<ChatAttachmentModel>();

        return attachments.Select(a => a.ToModel()).ToList();
    }

    /// <summary>
    /// Converts multiple GAIChatAttachment entities to lightweight ChatAttachmentModels (without Data field)
    /// </summary>
    public static List<ChatAttachmentModel> ToModelLight(this IEnumerable<GAIChatAttachment> attachments)
    {
        if (attachments == null)
            return new List<ChatAttachmentModel>();

        return attachments.Select(a => a.ToModelLight()).ToList();
    }

    /// <summary>
    /// Converts multiple GAIChatAttachment entities to ChatAttachmentParsedModels
    /// </summary>
    public static List<ChatAttachmentParsedModel> ToParsedModel(this IEnumerable<GAIChatAttachment> attachments)
    {
        if (attachments == null)
            return new List<ChatAttachmentParsedModel>();

        return attachments.Select(a => a.ToParsedModel()).ToList();
    }

    /// <summary>
    /// Converts multiple GAIChatAttachment entities to lightweight ChatAttachmentParsedModels (without Data field)
    /// </summary>
    public static List<ChatAttachmentParsedModel> ToParsedModelLight(this IEnumerable<GAIChatAttachment> attachments)
    {
        if (attachments == null)
            return new List<ChatAttachmentParsedModel>();

        return attachments.Select(a => a.ToParsedModelLight()).ToList();
    }
}
