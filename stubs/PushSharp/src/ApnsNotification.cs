// Stands in for PushSharp.Apple's ApnsNotification (one notification to an Apple device token).
using System;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace PushSharp.Apple
{
    public class ApnsNotification
    {
        static int nextIdentifier = 0;

        public ApnsNotification()
        {
            Identifier = Interlocked.Increment(ref nextIdentifier);
        }

        public int Identifier { get; private set; }

        public string DeviceToken { get; set; }

        public JObject Payload { get; set; }

        public DateTime? Expiration { get; set; }

        public override string ToString()
        {
            return Payload?.ToString(Newtonsoft.Json.Formatting.None) ?? "{}";
        }
    }
}
