using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Module.AI.Storage;

/// <summary>
/// Stores one image extracted from an attachment and placed by PageNumber and ImageIndex, with its
/// bytes, content type, size in kilobytes, an optional description and a flag saying whether it
/// went to the AI. Snapshots go to GAIChatAttachmentImageHistory.
/// </summary>
public class GAIChatAttachmentImage : SharedVersionableWithHistory<GAIChatAttachmentImageHistory, int>
{
	public int Id { get; set; }

	public int AttachmentId { get; set; }
	public int PageNumber { get; set; }
	public int ImageIndex { get; set; }
	public byte[] ImageData { get; set; }
	public string ContentType { get; set; }
	public int SizeKB { get; set; }
	public string? Description { get; set; }
	public bool SentToAI { get; set; } = false;

	[ForeignKey("AttachmentId")]
	public virtual GAIChatAttachment Attachment { get; set; }

	public override int GetRecordId()
	{
		return Id;
	}

	/// <summary>
	/// Id is not copied here, and ImageData is shared with the snapshot by reference.
	/// </summary>
	protected override void OnCreateHistory(GAIChatAttachmentImageHistory history)
	{
		history.AttachmentId = AttachmentId;
		history.PageNumber = PageNumber;
		history.ImageIndex = ImageIndex;
		history.ImageData = ImageData;
		history.ContentType = ContentType;
		history.SizeKB = SizeKB;
		history.Description = Description;
		history.SentToAI = SentToAI;
	}
}
