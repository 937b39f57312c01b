namespace Attain.Module.AI.Contract.Models;

/// <summary>How a caller feeds back on a message — the classic thumbs up/down as a vote.</summary>
public enum ChatFeedbackVote { Up = 1, Down = 2 }

/// <summary>
/// Client → server request to feed back on a message. Server resolves the target
/// message's predecessor user-message text (when applicable) before persisting.
///
/// <para>A feedback carries a <see cref="Vote"/> (thumbs up/down), a star
/// <see cref="Rating"/> (1–5) or both.</para>
/// </summary>
public class ChatFeedbackRequest
{
    public ChatFeedbackVote? Vote { get; set; }
    /// <summary>Optional star rating the user applied alongside their thumbs direction.</summary>
    public int? Rating { get; set; }
    /// <summary>Optional negative-feedback comment; ignored for thumbs-up votes.</summary>
    public string Comment { get; set; }
}

/// <summary>Recorded feedback attached to a chat message.</summary>
public class ChatMessageFeedbackModel
{
    public int TargetMessageId { get; set; }
    public ChatFeedbackVote Vote { get; set; }
    public int? Rating { get; set; }
    public string Comment { get; set; }
}
