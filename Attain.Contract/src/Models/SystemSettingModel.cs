/*
 * Describes one setting with a title, a value, an internal value and a data type.
 */
using System.Diagnostics;
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    [DebuggerDisplay("{DebuggerToString(),nq}")]
    public class SystemSettingModel
    {
        public int Id { get; set; }

        public string InternalRef { get; set; }

        public string Title { get; set; }

        public string Value { get; set; }

        public string InternalValue { get; set; }

        public SettingDataType DataType { get; set; }

        /// <summary>
        /// For Id 4, InternalRef "A" and Value "b" the debugger shows #4 A=b (SystemSettingModel),
        /// unquoted because of nq.
        /// </summary>
        public string DebuggerToString() => $"#{Id} {InternalRef}={Value} ({nameof(SystemSettingModel)})";
    }
}
