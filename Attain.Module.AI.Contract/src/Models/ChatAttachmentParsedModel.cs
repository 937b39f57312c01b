/*
 * Extends the chat attachment with what parsing yields: extracted text, an optional token count, a
 * summary, chunk and image metadata as strings, an extracted image count, whether images go into
 * context, and when parsing ran.
 */
namespace Attain.Module.AI.Contract.Models;

public class ChatAttachmentParsedModel : ChatAttachmentModel
{
    public string ParsedContent { get; set; }
    public int? TokenCount { get; set; }
    public string ContentSummary { get; set; }
    public string ChunksMetadata { get; set; }
    public DateTime? ParsedAt { get; set; }
    public int? ExtractedImageCount { get; set; }
    public bool ImagesIncludedInContext { get; set; }
    public string ImageMetadata { get; set; }
}
