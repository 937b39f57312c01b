/*
 * Snapshot row for GAIChatAttachmentImage; every copied field is nullable, and SetRecordId writes
 * the source image's Id into Id.
 */
using Attain.Storage.Contract;

namespace Attain.Module.AI.Storage;

public class GAIChatAttachmentImageHistory : SharedHistory<int>
{
	public int Id { get; set; }
	public int? AttachmentId { get; set; }
	public int? PageNumber { get; set; }
	public int? ImageIndex { get; set; }
	public byte[]? ImageData { get; set; }
	public string? ContentType { get; set; }
	public int? SizeKB { get; set; }
	public string? Description { get; set; }
	public bool? SentToAI { get; set; }

	public override void SetRecordId(int id)
	{
		Id = id;
	}
}
