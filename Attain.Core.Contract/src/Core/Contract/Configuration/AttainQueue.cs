/*
 * Names the background work queues as string constants, each tagged with a readable label, and
 * reads them back through reflection. GetNames yields every public static field's value, and
 * GetPredefined pairs each value with its QueueLabel text, so a new public const string with a
 * label appears in both. Both are lazy iterators that repeat the reflection on every enumeration,
 * and reflection does not promise a field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Attain.Core.Contract.Configuration
{
    internal sealed class AttainQueue
    {
        private AttainQueue() { }

        [QueueLabel("uncategorized operations")]
        public const string Default = "default";
        [QueueLabel("security validation")]
        public const string SecurityValidation = "secvalidate";
        [QueueLabel("achievement to individual security processing")]
        public const string SecurityFileAchToInd = "secfilea2i";
        [QueueLabel("achievement to achievement security processing")]
        public const string SecurityFileAchToAch = "secfilea2a";
        [QueueLabel("writing usage to logs")]
        public const string UsageLogs = "usagelogs";
        [QueueLabel("approval triggers")]
        public const string ApproveTriggers = "approvetriggers";
        [QueueLabel("caches synchronization")]
        public const string SynchronizeCaches = "synccaches";

        [QueueLabel("integrated systems synchronization")]
        public const string SynchronizeIntegratedSystems = "syncintegratedsystems";

        [QueueLabel("communication actions execution")]
        public const string ExecuteScheduledCommunicationActions = "executecommunicationactions";

        [QueueLabel("device token cleanup")]
        public const string DeviceTokenCleanup = "devicetokenscleanup";

        [QueueLabel("live date change")]
        public const string LiveDateChange = "livedatechange";

        [QueueLabel("uncategorized operations")]
        public const string Metrics = "metrics";

        /// <summary>
        /// Name and Label are set only by GetPredefined, since the constructor and setters are
        /// private.
        /// </summary>
        public string Name { get; private set; }

        public string Label { get; private set; }

        public class QueueLabelAttribute : Attribute
        {
            public string _label;

            public QueueLabelAttribute(string label)
            {
                _label = label;
            }

            /// <summary>
            /// Converts to the label text, or to null when the attribute itself is null.
            /// </summary>
            public static implicit operator string?(QueueLabelAttribute qla) => qla?._label;
        }

        public static implicit operator string?(AttainQueue q) => q?.Name;

        public static IEnumerable<string> GetNames()
        {
            var fields = typeof(AttainQueue).GetFields(BindingFlags.Public | BindingFlags.Static);

            foreach (var field in fields)
            {
                var strValue = field.GetValue(null) as string;
                yield return strValue;
            }
        }

        public static IEnumerable<AttainQueue> GetPredefined()
        {
            var fields = typeof(AttainQueue).GetFields(BindingFlags.Public | BindingFlags.Static);

            foreach (var field in fields)
            {
                // A field without QueueLabel yields an empty array, so FirstOrDefault gives null
                // and Label stays null. Labels need not be unique: Metrics shares its label with
                // Default.
                var attributes = (QueueLabelAttribute[])field.GetCustomAttributes(typeof(QueueLabelAttribute), false)!;

                var attribute = (string)attributes.FirstOrDefault();
                var strValue = field.GetValue(null) as string;
                yield return new AttainQueue { Name = strValue, Label = attribute };
            }
        }
    }
}
