// Stands in for PushSharp's ApnsNotification (one notification to one Apple device).
using Newtonsoft.Json.Linq;

namespace PushSharp.Apple
{
    public class ApnsNotification
    {
        private static int _nextIdentifier;

        public ApnsNotification()
        {
            Identifier = Interlocked.Increment(ref _nextIdentifier);
        }

        public int Identifier { get; }

        public string DeviceToken { get; set; }

        public JObject Payload { get; set; }

        public DateTime? Expiration { get; set; }

        /// <summary>As in PushSharp: a device token is 64 hexadecimal characters.</summary>
        public bool IsDeviceRegistrationIdValid()
            => !string.IsNullOrEmpty(DeviceToken) && DeviceToken.Length == 64 && DeviceToken.All(Uri.IsHexDigit);

        public override string ToString() => Payload?.ToString(Newtonsoft.Json.Formatting.None) ?? "{}";
    }
}
