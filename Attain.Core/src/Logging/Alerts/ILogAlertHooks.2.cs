/*
 * Declares the callbacks a log event passes through, one for usage payloads and one for errors
 * with context.
 */
using System;

namespace Attain.Core.Logging.Alerts
{
    public interface ILogAlertHooks
    {
        void OnUsage(LogPayload usage);

        void OnError(Exception exception, LogPayload context);
    }
}
