namespace Attain.Module.AI.Contract.Models;

/// <summary>
/// Re-attaches a live realtime call whose in-memory session is gone: the chat session it records
/// into, and the tuning, response-gate state, UI context and grounding sources to resume with.
/// </summary>
public class RealtimeAttachRequest
{
    public int SessionId { get; set; }
    public RealtimeSessionTuningModel Tuning { get; set; }
    public bool ResponseGateArmed { get; set; }
    public UiContextModel UiContext { get; set; }
    public int[] GroundingSourceIds { get; set; }
}
