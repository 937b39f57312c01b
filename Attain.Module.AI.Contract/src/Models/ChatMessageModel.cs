/*
 * One chat message with its role, text, timestamp and author, plus the attachments, tool calls and
 * sources attached to it. The three lists start empty, while Feedback stays null until set.
 * CreatedByMe is a flag kept apart from the CreatedBy name string.
 */
using Attain.Module.Sources.Contract.Models;

namespace Attain.Module.AI.Contract.Models;

public class ChatMessageModel
{
    public int Id { get; set; }
    public int SessionId { get; set; }
    public string Role { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public DateTime Timestamp { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public bool CreatedByMe { get; set; }
    public List<ChatAttachmentModel> Attachments { get; set; } = new List<ChatAttachmentModel>();
    public List<ChatToolCallModel> ToolCalls { get; set; } = new List<ChatToolCallModel>();
    public List<SourceItemModel> Sources { get; set; } = new List<SourceItemModel>();
    public ChatMessageFeedbackModel Feedback { get; set; }
}
