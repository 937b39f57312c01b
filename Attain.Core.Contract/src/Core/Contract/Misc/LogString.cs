/*
 * Mutable text accumulator for building log messages with +, Append and implicit string
 * conversions. Every operation writes into one private StringBuilder, so all references to the
 * same instance see each append.
 */
using System.Linq;
using System.Text;
using Attain.Contract.Models;

namespace Attain.Core.Contract.Misc
{
    public class LogString
    {
        /// <summary>
        /// Appends into left itself rather than copying, so x += "a" grows the shared instance; a
        /// null left starts a fresh one.
        /// </summary>
        public static LogString operator +(LogString left, string right)
        {
            if (left == null) left = new LogString();
            left._sb.Append(right);
            return left;
        }

        public static implicit operator string(LogString logString)
        {
            return logString?._sb.ToString() ?? string.Empty;
        }

        public static implicit operator LogString(string value)
        {
            var ret = new LogString();
            if (!string.IsNullOrEmpty(value)) ret._sb.Append(value);
            return ret;
        }

        public LogString Append(string value)
        {
            _sb.Append(value);
            return this;
        }

        public override string ToString()
        {
            return _sb.ToString();
        }

        private readonly StringBuilder _sb = new StringBuilder();
    }
}
