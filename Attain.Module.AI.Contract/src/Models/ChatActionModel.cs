namespace Attain.Module.AI.Contract.Models;

/// <summary>
/// One persisted QA-mutating tool call — what was proposed, audited, and (maybe) executed
/// in a chat session, and whether a human has passed approval on it yet.
/// </summary>
public class ChatActionModel
{
    public int Id { get; set; }
    public int SessionId { get; set; }

    /// <summary>
    /// Captured at the moment the tool was dispatched — independent of whatever session workspace
    /// is selected afterward. `null` when the user was on the All AI view (no workspace context).
    /// </summary>
    public int? WorkspaceId { get; set; }
    public int? RecordId { get; set; }
    public string ActionType { get; set; }
    public string Status { get; set; }
    public int? PerformedBy { get; set; }
    public string ReasonText { get; set; }

    /// <summary>
    /// Account that passed approval on this action; null while awaiting approval or when
    /// approval isn't required for its workspace.
    /// </summary>
    public int? ApprovedBy { get; set; }

    /// <summary>When the approving account passed approval; null alongside <see cref="ApprovedBy"/>.</summary>
    public DateTime? ApprovedOn { get; set; }
}
