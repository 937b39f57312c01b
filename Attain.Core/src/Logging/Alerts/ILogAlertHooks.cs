/*
 * Declares the callbacks the logging layer invokes with usage records and with exceptions plus
 * their logging context payload.
 */
using System;

namespace Attain.Core.Logging.Alerts;

/// <summary>
/// Hooks invoked from the logging layer so usage records and errors can raise alerts.
/// </summary>
public interface ILogAlertHooks
{
    void OnUsage(LogPayload usage);
    void OnError(Exception exception, LogPayload context);
}
