namespace Attain.Module.AI.Contract.Models;

/// <summary>How a session uses its signals — the signal axis of this session's GroundingScope.</summary>
public enum SignalsGroundingMode { SignalsAndChat, SignalsOnly, Explain }

/// <summary>
/// The session's signal grounding — a mode and the signals it scopes the AI to
/// (SignalIds belong to the session's workspace). The lever the composer's
/// SignalsGrounding control edits.
/// </summary>
public class SignalsGroundingModel
{
    public SignalsGroundingMode Mode { get; set; }
    public int[] SignalIds { get; set; }
}
