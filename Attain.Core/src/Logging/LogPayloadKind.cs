/*
 * Kind of a queued log entry: a level-tagged log row or a usage trace (see LogPayload.AddTo).
 */
namespace Attain.Core.Logging
{
    public enum LogPayloadKind
    {
        Log,
        Usage
    }
}
