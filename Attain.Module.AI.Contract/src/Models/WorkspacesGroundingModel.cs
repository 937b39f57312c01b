namespace Attain.Module.AI.Contract.Models;

/// <summary>
/// The session's workspace context — mirrors
/// <see cref="SourcesGroundingModel"/> / <see cref="SignalsGroundingModel"/>:
/// the workspace the session is grounded on.
/// </summary>
public class WorkspacesGroundingModel
{
    public int WorkspaceId { get; set; }
}
