/*
 * Groups the Chat, Assistant and TelemetryScan deployment types into one shared static array.
 */
using Attain.Contract.Enums;

namespace Attain.Module.AI.Core.Utility
{
    internal static class ChatDeploymentFilter
    {
        public static readonly DeploymentType[] Chat =
        {
            DeploymentType.Chat,
            DeploymentType.Assistant,
            DeploymentType.TelemetryScan
        };
    }
}
