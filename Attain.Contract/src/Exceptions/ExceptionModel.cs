/*
 * Turns any Exception into a plain-property model through an implicit conversion. The conversion
 * copies message, source and stack trace and converts the inner exception chain recursively.
 * ToString rebuilds text much like an exception's own, joining the levels with " ---> ".
 */
using System;
using System.Text;

namespace Attain.Contract.Exceptions
{
    /// <summary>
    /// Exception data transfer model
    /// </summary>
    public class ExceptionModel
    {
        public string Message { get; set; }
        public string Source { get; set; }
        public string StackTrace { get; set; }
        public ExceptionModel InnerException { get; set; }
        public Exception ActualException { get; set; }

        public static implicit operator ExceptionModel(Exception ex)
        {
            // Null maps to null, which ends the recursion at the innermost exception. Each
            // converted level keeps its original in ActualException.
            if (ex == null) return null;

            return new ExceptionModel {
                Message = ex.Message,
                Source = ex.Source,
                StackTrace = ex.StackTrace,
                InnerException = ex.InnerException == null ? null : (ExceptionModel)ex.InnerException,
                ActualException = ex
            };
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Start with the exception type name and message
            var typeName = ActualException?.GetType().FullName;
            // When ActualException is null, as happens when the model was filled by setting its
            // properties directly, only the message is written, with no type name.
            sb.Append(typeName is not null ? typeName + ": " + Message : Message);
            if (!string.IsNullOrWhiteSpace(Source))
            {
                sb.Append($" (Source: {Source})");
            }
            if (!string.IsNullOrWhiteSpace(StackTrace))
            {
                sb.Append(System.Environment.NewLine).Append(StackTrace);
            }
            if (InnerException != null)
            {
                // Each inner level follows a new line and " ---> ", so a chain of three exceptions
                // prints two arrows.
                sb.Append(System.Environment.NewLine)
                  .Append(" ---> ")
                  .Append(InnerException.ToString());
            }
            return sb.ToString();
        }
    }
}
