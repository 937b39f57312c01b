/*
 * Turns an Exception into a plain model and the model into readable text. The implicit conversion
 * copies message, source and stack trace and converts the inner exception recursively, so a whole
 * chain becomes nested models. A null exception converts to null, which ends the recursion.
 * ToString walks the same chain and joins each level with an arrow on a new line.
 */
using System.Text;

namespace Attain.Contract.Exceptions
{
    public class ExceptionModel
    {
        public string Message { get; set; }
        public string Source { get; set; }
        public string StackTrace { get; set; }
        public ExceptionModel InnerException { get; set; }
        /// <summary>
        /// Keeps the original exception; ToString uses it only to print the full type name.
        /// </summary>
        public Exception ActualException { get; set; }

        public static implicit operator ExceptionModel(Exception ex)
        {
            if (ex == null)
                return null;

            return new()
            {
                Message = ex.Message,
                Source = ex.Source,
                StackTrace = ex.StackTrace,
                InnerException = ex.InnerException == null
                    ? null
                    : (ExceptionModel)ex.InnerException,
                ActualException = ex
            };
        }

        public override string ToString()
        {
            var builder = new StringBuilder();

            // Actual exception type + message
            var type = ActualException?.GetType().FullName;
            // Example: an InvalidOperationException with message "x" prints
            // "System.InvalidOperationException: x", while a model built by hand without
            // ActualException prints just "x".
            builder.Append(type == null ? Message : $"{type}: {Message}");

            // Optional additional context
            if (!string.IsNullOrWhiteSpace(Source))
                builder.Append($" (Source: {Source})");

            if (!string.IsNullOrWhiteSpace(StackTrace))
                builder.Append(Environment.NewLine).Append(StackTrace);

            // Nested exceptions
            if (InnerException != null)
                builder
                    .Append(Environment.NewLine)
                    .Append(" ---> ")
                    .Append(InnerException);

            return builder.ToString();
        }
    }
}
