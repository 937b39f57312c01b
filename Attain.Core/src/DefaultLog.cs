/*
 * Implements ILog by writing each message to the console through System.WriteConsole, sending
 * Debug and TraceApi to its debug level, Error to error, Info to info and Warning to warn.
 * Overloads taking fmt and vars build the text with string.Format, so a malformed format string or
 * too few vars throws FormatException instead of logging. Overloads taking an exception append "
 * Exception: " and the exception's string form after the formatted text.
 */
using Attain.Contract.Exceptions;
using Attain.Contract.Logging;
using System;

namespace Attain.Core
{
    public class DefaultLog
        : ILog
    {
        public void Debug(string message)
        {
            System.WriteConsole.Debug(message);
        }

        public void Error(string message)
        {
            System.WriteConsole.Error(message);
        }

        public void Error(string fmt, params object[] vars)
        {
            System.WriteConsole.Error(string.Format(fmt, vars));
        }

        public void Error(Exception exception, string fmt, params object[] vars)
        {
            // For fmt "Failed job {0}" and vars {7}, the output is "Failed job 7 Exception: "
            // followed by the exception's ToString, which includes its stack trace.
            System.WriteConsole.Error($"{string.Format(fmt, vars)} Exception: {exception}");
        }

        public void Error(ExceptionModel exception, string fmt, params object[] vars)
        {
            System.WriteConsole.Error($"{string.Format(fmt, vars)} Exception: {exception}");
        }

        public void Info(string message)
        {
            System.WriteConsole.Info(message);
        }

        public void Info(string fmt, params object[] vars)
        {
            System.WriteConsole.Info(string.Format(fmt, vars));
        }

        public void Info(Exception exception, string fmt, params object[] vars)
        {
            System.WriteConsole.Info($"{string.Format(fmt, vars)} Exception: {exception}");
        }

        public void TraceApi(string componentName, string method, TimeSpan timespan)
        {
            // Writes lines of the form "TRACE: Component Method 00:00:01.5000000", using
            // TimeSpan's default formatting.
            System.WriteConsole.Debug($"TRACE: {componentName} {method} {timespan}");
        }

        public void TraceApi(string componentName, string method, TimeSpan timespan, string properties)
        {
            // The properties text is appended as is, without going through string.Format.
            System.WriteConsole.Debug($"TRACE: {componentName} {method} {timespan} {properties}");
        }

        public void TraceApi(string componentName, string method, TimeSpan timespan, string fmt, params object[] vars)
        {
            System.WriteConsole.Debug($"TRACE: {componentName} {method} {timespan} {string.Format(fmt, vars)}");
        }

        public void Warning(string message)
        {
            System.WriteConsole.Warn(message);
        }

        public void Warning(string fmt, params object[] vars)
        {
            System.WriteConsole.Warn(string.Format(fmt, vars));
        }

        public void Warning(Exception exception, string fmt, params object[] vars)
        {
            System.WriteConsole.Warn($"{string.Format(fmt, vars)} Exception: {exception}");
        }
    }
}
