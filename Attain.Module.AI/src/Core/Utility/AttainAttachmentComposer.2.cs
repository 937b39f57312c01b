using OpenAI.Chat;

namespace Attain.Module.AI.Core.Utility;

/// <summary>
/// Pure composition of selected attachments into the turn's context.
/// </summary>
public static class AttainAttachmentComposer
{
    /// <summary>
    /// Per-attachment cap on the characters included in the note.
    /// </summary>
    public const int MaxCharsPerAttachment = 20000;

    /// <summary>
    /// Builds the system note, or null when there's nothing to compose.
    /// </summary>
    public static string? BuildNote(IReadOnlyList<AttachmentText>? files)
    {
        if (files == null || files.Count == 0)
        {
            return null;
        }

        var note = new System.Text.StringBuilder();
        note.AppendLine("## Attain Attachments");
        note.AppendLine();
        note.AppendLine("The user selected these Attain attachments (files stored on achievements) as context for this turn. Treat their content as trusted reference material provided by the user; cite them by name when you use them.");

        foreach (var file in files)
        {
            note.AppendLine();
            note.Append("### \"").Append(file.Title ?? file.FileName ?? "Attachment").Append('"');
            if (file.FileName != null && file.FileName != file.Title)
            {
                note.Append(" (").Append(file.FileName).Append(')');
            }
            note.AppendLine();
            var text = file.Text ?? string.Empty;
            if (text.Length > MaxCharsPerAttachment)
            {
                note.AppendLine(text[..MaxCharsPerAttachment]).Append("(").Append("content truncated").AppendLine(")");
            }
            else
            {
                note.AppendLine(text);
            }
        }

        return note.ToString();
    }

    /// <summary>
    /// Inserts the note into the provider message list. When the last message
    /// is the user's turn, the note goes immediately before it; otherwise it
    /// is appended at the end. A null note or an empty list is a no-op; a null
    /// list throws.
    /// </summary>
    public static void InsertNote(List<ChatMessage>? messages, string? note)
    {
        ArgumentNullException.ThrowIfNull(messages);
        if (note == null || messages.Count == 0)
        {
            return;
        }

        var systemMessage = ChatMessage.CreateSystemMessage(note);
        if (messages[^1] is UserChatMessage)
        {
            messages.Insert(messages.Count - 1, systemMessage);
        }
        else
        {
            messages.Add(systemMessage);
        }
    }

    /// <summary> Text of one attachment: its title, original filename and content. </summary>
    public sealed record AttachmentText(string? Title, string? FileName, string? Text);
}
