/*
 * Snapshot row for GAIChatAttachment whose fields are nullable versions of the source's, including
 * the file bytes, so each snapshot can hold a full copy of the content; SetRecordId stores the
 * source Id.
 */
using Attain.Storage.Contract;
using System;

namespace Attain.Module.AI.Storage;

public class GAIChatAttachmentHistory : SharedHistory<int>
{
	public int Id { get; set; }
	public int? MessageId { get; set; }
	public string? FileName { get; set; }
	public string? ContentType { get; set; }
	public byte[]? Data { get; set; }
	public long? Size { get; set; }
	public string? ParsedContent { get; set; }
	public int? TokenCount { get; set; }
	public string? ContentSummary { get; set; }
	public string? ChunksMetadata { get; set; }
	public DateTime? ParsedAt { get; set; }

	// Image extraction fields
	public int? ExtractedImageCount { get; set; }
	public bool? ImagesIncludedInContext { get; set; }
	public string? ImageMetadata { get; set; }

	public override void SetRecordId(int id)
	{
		Id = id;
	}
}
