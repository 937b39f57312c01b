namespace Attain.Module.AI.Contract.Models;

/// <summary>
/// Transport form for a chat attachment so the request still rides the JSON pipeline.
/// </summary>
public class ChatAttachmentUpload
{
    public string FileName { get; set; } = string.Empty;
    public string ContentType { get; set; } = string.Empty;

    /// <summary>Raw file bytes.</summary>
    public byte[] Data { get; set; } = Array.Empty<byte>();
}
