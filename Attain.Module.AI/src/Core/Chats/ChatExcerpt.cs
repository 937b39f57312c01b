namespace Attain.Module.AI.Core.Chats;

/// <summary>
/// A section of a conversation, with the rest of it one fetch away.
///
/// Time on both ends of the range lets the UI say how long ago the conversation was without a second
/// round trip, and <see cref="Window"/> is paged by message identifier rather than offsets.
/// </summary>
public sealed record ChatExcerpt(ChatSessionInfo Session, DateTime? StartedAt, DateTime? LastMessageAt, ChatExcerptWindow Window);
