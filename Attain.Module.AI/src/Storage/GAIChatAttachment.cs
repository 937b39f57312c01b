/*
 * Stores a file attached to a chat message. It holds the raw bytes and their size, the text parsed
 * from the file with its token count, summary and chunk metadata, and details of extracted images,
 * which are kept as GAIChatAttachmentImage rows. Changes are snapshotted into
 * GAIChatAttachmentHistory.
 */
using Attain.Storage.Contract;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Module.AI.Storage;

public class GAIChatAttachment : SharedVersionableWithHistory<GAIChatAttachmentHistory, int>
{
	public int Id { get; set; }

	/// <summary>
	/// This attribute and the one on Message name the same relationship from opposite ends.
	/// </summary>
	[ForeignKey("Message")]
	public int MessageId { get; set; }
	public string FileName { get; set; } = string.Empty;
	public string ContentType { get; set; } = string.Empty;
	public byte[] Data { get; set; }
	public long Size { get; set; }
	public string? ParsedContent { get; set; }
	public int? TokenCount { get; set; }
	public string? ContentSummary { get; set; }
	public string? ChunksMetadata { get; set; }
	public DateTime? ParsedAt { get; set; }

	// Image extraction fields
	public int? ExtractedImageCount { get; set; }
	public bool ImagesIncludedInContext { get; set; }
	public string? ImageMetadata { get; set; }

	[ForeignKey("MessageId")]
	public virtual GAIChatMessage Message { get; set; }

	/// <summary>
	/// Starts as an empty list so images can be added before the row is saved.
	/// </summary>
	public virtual ICollection<GAIChatAttachmentImage> Images { get; set; } = new List<GAIChatAttachmentImage>();

	public override int GetRecordId()
	{
		return Id;
	}

	/// <summary>
	/// Data is assigned by reference, so the snapshot shares the same byte array; the Images
	/// collection is not snapshotted, and Id is left to SetRecordId.
	/// </summary>
	protected override void OnCreateHistory(GAIChatAttachmentHistory history)
	{
		history.MessageId = MessageId;
		history.FileName = FileName;
		history.ContentType = ContentType;
		history.Data = Data;
		history.Size = Size;
		history.ParsedContent = ParsedContent;
		history.TokenCount = TokenCount;
		history.ContentSummary = ContentSummary;
		history.ChunksMetadata = ChunksMetadata;
		history.ParsedAt = ParsedAt;
		history.ExtractedImageCount = ExtractedImageCount;
		history.ImagesIncludedInContext = ImagesIncludedInContext;
		history.ImageMetadata = ImageMetadata;
	}
}
