/*
 * Declares logging-related attributes for methods (NoTrace also fits classes), each holding its
 * own settings. All share the abstract AspectAttribute base, so one lookup against that base type
 * matches any of them.
 */
namespace Attain.Core.Contract.Aspects {
  public abstract class AspectAttribute : System.Attribute { }

  /// <summary>
  /// AllowMultiple = false allows one of these per method; Inherited = true makes an override of a
  /// marked method report it too.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
  public class LogAfterAttribute : AspectAttribute {
    public string Message { get; set; }
    public LogAfterAttribute(string message) { Message = message; }
  }

  [System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
  public class LogBeforeAttribute : AspectAttribute {
    public string Message { get; set; }
    public LogBeforeAttribute(string message) { Message = message; }
  }

  [System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
  public class LogExceptionAttribute : AspectAttribute {
    public string Message { get; set; }
    public LogExceptionAttribute(string message) { Message = message; }
    /// <summary>
    /// Passes Message, the argument dictionary and replaceEmpty unchanged to TokenFormatter.Format
    /// and returns its result.
    /// </summary>
    public string FormatMessage(System.Collections.Generic.IDictionary<string, object> args, bool replaceEmpty = false) {
      return Attain.Contract.Misc.TokenFormatter.Format(Message, args, replaceEmpty);
    }
  }

  /// <summary>
  /// Carries no data; only its presence on a class or method matters.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
  public sealed class NoTraceAttribute : AspectAttribute {
  }
}
