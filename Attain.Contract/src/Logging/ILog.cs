/*
 * A logging contract with one plain-message overload for Debug and, for Info, Warning and Error,
 * overloads taking a plain message, a format string with arguments, or an exception with a format
 * string; Error also accepts an ExceptionModel. TraceApi records a component, a method and the
 * elapsed TimeSpan, with optional extra detail.
 */
using Attain.Contract.Exceptions;

namespace Attain.Contract.Logging;

public interface ILog
{
    void Debug(string message);

    void Info(string message);
    void Info(string fmt, params object[] vars);
    void Info(Exception exception, string fmt, params object[] vars);

    void Warning(string message);
    void Warning(string fmt, params object[] vars);
    void Warning(Exception exception, string fmt, params object[] vars);

    void Error(string message);
    void Error(string fmt, params object[] vars);
    void Error(Exception exception, string fmt, params object[] vars);
    void Error(ExceptionModel exception, string fmt, params object[] vars);

    void TraceApi(string componentName, string method, TimeSpan timespan);
    void TraceApi(string componentName, string method, TimeSpan timespan, string properties);
    void TraceApi(string componentName, string method, TimeSpan timespan, string fmt, params object[] vars);
}
