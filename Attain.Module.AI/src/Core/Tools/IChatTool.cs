using System.Threading.Tasks;
using Attain.Module.AI.Contract;

namespace Attain.Module.AI.Core.Tools;

/// <summary>
/// A function the chat model may call. The chat and realtime surfaces offer every registered tool
/// by name, description and JSON parameter schema, copy the request's grounding onto the tool
/// before it runs, and hand it the model's JSON arguments.
/// </summary>
public interface IChatTool
{
    /// <summary>Function name the model calls the tool by.</summary>
    string Name { get; }

    /// <summary>Description offered to the model.</summary>
    string Description { get; }

    /// <summary>Withheld from non-administrators.</summary>
    bool AdminOnly { get; }

    /// <summary>Offered on the realtime (voice) surface as well.</summary>
    bool AvailableInRealtime { get; }

    /// <summary>Grounding axes the tool needs before it is offered.</summary>
    ChatToolMode Mode { get; }

    int? SessionId { get; set; }
    int[] GroundingSourceIds { get; set; }
    int[] GroundingChatAttachmentIds { get; set; }
    int[] GroundingAttainAttachmentIds { get; set; }
    int? GroundingWorkspaceId { get; set; }
    bool GeneralKnowledgeAllowed { get; set; }

    /// <summary>JSON schema object of the function parameters.</summary>
    object GetParametersSchema();

    /// <summary>Runs the tool with the model's JSON arguments and returns the result text.</summary>
    Task<string> ExecuteAsync(string arguments);
}
