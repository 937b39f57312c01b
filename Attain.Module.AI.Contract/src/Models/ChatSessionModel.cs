using Attain.Contract.Enums;

namespace Attain.Module.AI.Contract.Models;

public class ChatSessionModel
{
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public DateTime CreatedDate { get; set; }
    public DateTime LastUpdated { get; set; }
    public int ParticipantId { get; set; }

    public List<ChatMessageModel> Messages { get; set; } = new List<ChatMessageModel>();
    public List<ChatIndLinkModel> IndLinks { get; set; } = new List<ChatIndLinkModel>();
    public bool Hidden { get; set; }

    public Role Role { get; set; }

    /// <summary>
    /// Grounding for this session, as stored on the session. Null on creation until the
    /// first completion request stamps one in.
    /// </summary>
    public ChatSessionOptionsModel Options { get; set; }
}

/// <summary>
/// The session's stored grounding — its scope plus each axis's grounding.
/// </summary>
public class ChatSessionOptionsModel
{
    public GroundingScope Scope { get; set; }
    public SourcesGroundingModel SourcesGrounding { get; set; }
    public SignalsGroundingModel SignalsGrounding { get; set; }
    public WorkspacesGroundingModel WorkspacesGrounding { get; set; }
}
