using Attain.Contract.Logging;
using Attain.Module.AI.Contract;

namespace Attain.Module.AI.Core.Tools;

/// <summary>
/// Base for achievement-grounding tools that may be exposed from the localized Melritia dialog but
/// are NOT offered to the global copilot.
/// </summary>
/// <remarks>
/// Those tools read a specific achievement's graph (details, attachments). In the localized view
/// the subject is that achievement; on the global assistant there is no subject, so the tool's
/// runtime access check rejects it — but the schema would still be advertised, making the chat
/// model call a tool every invocation refuses. Marking them <see cref="ChatToolMode.SignalsOnly"/> keeps
/// them available to the Signal context while excluded from the copilot surface by construction.
/// </remarks>
public abstract class SignalToolBase : ChatToolBase
{
    public override ChatToolMode Mode => ChatToolMode.SignalsOnly;

    protected SignalToolBase(ILog log) : base(log)
    {
    }
}
