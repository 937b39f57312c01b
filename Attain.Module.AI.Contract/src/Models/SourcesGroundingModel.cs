namespace Attain.Module.AI.Contract.Models;

/// <summary>How a session uses its sources — the source axis of this session's GroundingScope.</summary>
public enum SourcesGroundingMode { SourcesAndChat, SourcesOnly }

/// <summary>
/// The session's source grounding — a mode and the sources it scopes the AI to
/// (SourceIds belong to the session's workspace). The lever the composer's
/// SourcesGrounding control edits.
/// </summary>
public class SourcesGroundingModel
{
    public SourcesGroundingMode Mode { get; set; }
    public int[] SourceIds { get; set; }
}
