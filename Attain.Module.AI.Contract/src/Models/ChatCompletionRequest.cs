namespace Attain.Module.AI.Contract.Models;

public class ChatCompletionRequest
{
    public int? SessionId { get; set; }

    /// <summary>
    /// Optional existing chat message this turn belongs to. Set by the regenerate
    /// + edit-user-message flows so the server keeps every other chat message
    /// (siblings, untouched ancestors/descendants) in place and only swaps the one
    /// specific message identified here. Falls back to the legacy "delete
    /// last N messages" path when null for backwards compat.
    /// </summary>
    public int? MessageId { get; set; }

    /// <summary>
    /// The chat-scope intent from the Attain-owned taxonomy — one unified
    /// ladder the source and signal axes project onto. Present on every
    /// request: the session's active scope, possibly just recontextualized
    /// from the mounted UiContext.
    /// </summary>
    public GroundingScope Scope { get; set; }

    /// <summary>
    /// Access mode applied before expanding scope into concrete tool names. Values lower
    /// than Unlimited restrict the request to the direct selections plus discovery and
    /// verification tools allowed by <see cref="Scope"/>.
    /// </summary>
    public GroundingMode Mode { get; set; }

    /// <summary>
    /// The session's source grounding — the projection of the checked Sources across
    /// the worksheet union. Null means "no constraint on this axis": the AI gets the
    /// text contract plus the discovery tools.
    /// </summary>
    public SourcesGroundingModel SourcesGrounding { get; set; }

    /// <summary>
    /// The session's signal grounding — the projection of the checked Signals across
    /// the worksheet union. Null means "no constraint on this axis".
    /// </summary>
    public SignalsGroundingModel SignalsGrounding { get; set; }

    /// <summary>
    /// The session's workspace grounding — the workspace the user chose, mirroring
    /// the signal/source grounding above. Null is "no constraint": the AI picks the
    /// workspace itself.
    /// </summary>
    public WorkspacesGroundingModel WorkspacesGrounding { get; set; }

    /// <summary>
    /// Optional live UI context the panel snapshots at request time — the records the
    /// user is currently looking at (kanban columns, table rows…) and whether it spans
    /// their whole account or one surface. The service renders it into the per-request
    /// state block as READ-ONLY awareness of the user's focus; it never overrides the
    /// grounding modes above. Null (other hosts) leaves the prompt's native data
    /// section unchanged.
    /// </summary>
    public UiContextModel UiContext { get; set; }

    public string Message { get; set; } = string.Empty;

    public List<int> ChatAttachmentIds { get; set; }
    public List<int> AttainAttachmentIds { get; set; }

    public List<ChatAttachmentModel> Attachments { get; set; } = new List<ChatAttachmentModel>();
    public bool UseTools { get; set; } = true;

    /// <summary>
    /// When set (with <see cref="SessionId"/>), the service will synthesize a turn that asks
    /// the AI to regenerate from the user message at this 0-based index rather than
    /// appending a fresh user message. Used by the per-message regenerate flow: truncate
    /// the persisted history to [0..this index), then run the AI step on that prefix
    /// without re-sending or re-persisting the same user message.
    /// </summary>
    public int? RegenerateFromMessageId { get; set; }

    /// <summary>
    /// When set (with <see cref="SessionId"/>), the service will edit the persisted user-message
    /// row at this ChatMessage Id in place — rewriting its content and clearing its attachments
    /// — and then run a fresh AI turn against the (just-edited) prefix. Everything after that
    /// user message is deleted as the regenerate path is about to produce a new assistant reply.
    /// </summary>
    public int? EditMessageId { get; set; }
}
