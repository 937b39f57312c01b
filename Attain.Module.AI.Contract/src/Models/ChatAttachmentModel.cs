/*
 * Carries one chat attachment's file name, content type, raw bytes and a separate Size value,
 * linked to a message by MessageId.
 */
namespace Attain.Module.AI.Contract.Models;

public class ChatAttachmentModel
{
    public int Id { get; set; }
    public int MessageId { get; set; }
    public string FileName { get; set; } = string.Empty;
    public string ContentType { get; set; } = string.Empty;
    public byte[] Data { get; set; }
    public long Size { get; set; }
}
