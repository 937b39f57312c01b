namespace Attain.Module.AI.Contract.Models;

public class ChatCompletionResponse
{
    public int SessionId { get; set; }
    public ChatMessageModel Message { get; set; } = new ChatMessageModel();
    public bool Success { get; set; }
    public string Error { get; set; } = string.Empty;

    /// <summary>
    /// Heuristic token estimate (4-chars-per-token) of the bytes the server actually sent to the
    /// AI model — user message + qualifying attachments + replayed history. The UI compares this
    /// to the model's max-input-token limit to colour the sender count (green → yellow → red) as
    /// a chat fills the window. Set on every code path so the UI never has to guess.
    /// </summary>
    public int EstimatedInputTokens { get; set; }

    /// <summary>
    /// Server-authoritative id of the user message this turn persisted (or
    /// mutated). Populated on fresh sends, regenerate-from-user-message turns,
    /// and edit-user-message turns. Null on regenerate-of-latest-assistant
    /// turns, where the user message persisted in an earlier turn and there's
    /// nothing new to identify.
    /// </summary>
    public int? UserMessageId { get; set; }

    /// <summary>
    /// Real server-generated title for the just-persisted session — set when
    /// this turn CREATED it (compact LLM completion over the user's question)
    /// and still carries the default "New AI Session" label. Null for
    /// continued turns (the user renamed it themselves; the header edit is
    /// authoritative) and on failure (the client's snippet default stands).
    /// The panel applies it to the title input and the sidebar row live.
    /// </summary>
    public string Title { get; set; }
}
