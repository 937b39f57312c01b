// Stands in for PushSharp's ApnsServiceBroker (queues notifications and sends them to APNs).
// No APNs server is reachable here: a queued notification is checked as APNs would check it,
// kept in Sent when valid, and reported through OnNotificationSucceeded or OnNotificationFailed.
using System.Collections.Concurrent;
using System.Text;

namespace PushSharp.Apple
{
    public delegate void NotificationSuccessDelegate(ApnsNotification notification);

    public delegate void NotificationFailureDelegate(ApnsNotification notification, AggregateException exception);

    public class ApnsServiceBroker
    {
        // APNs' limit on the payload of a notification (the binary interface).
        private const int MaxPayloadBytes = 2048;

        private readonly ConcurrentQueue<ApnsNotification> _sent = new();
        private bool _running;

        public ApnsServiceBroker(ApnsConfiguration configuration)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public ApnsConfiguration Configuration { get; }

        public event NotificationSuccessDelegate OnNotificationSucceeded;

        public event NotificationFailureDelegate OnNotificationFailed;

        /// <summary>The notifications that this broker accepted, in order.</summary>
        public IReadOnlyCollection<ApnsNotification> Sent => _sent.ToArray();

        public void Start() => _running = true;

        public void Stop() => _running = false;

        public void QueueNotification(ApnsNotification notification)
        {
            if (!_running)
                throw new InvalidOperationException("The broker is not started.");

            var status = Check(notification);
            if (status == ApnsNotificationErrorStatusCode.NoErrors)
            {
                _sent.Enqueue(notification);
                OnNotificationSucceeded?.Invoke(notification);
            }
            else
            {
                OnNotificationFailed?.Invoke(notification, new AggregateException(new ApnsNotificationException(status, notification)));
            }
        }

        private static ApnsNotificationErrorStatusCode Check(ApnsNotification notification)
        {
            if (string.IsNullOrEmpty(notification.DeviceToken))
                return ApnsNotificationErrorStatusCode.MissingDeviceToken;
            if (!notification.IsDeviceRegistrationIdValid())
                return ApnsNotificationErrorStatusCode.InvalidTokenSize;
            if (notification.Payload == null)
                return ApnsNotificationErrorStatusCode.MissingPayload;
            if (Encoding.UTF8.GetByteCount(notification.ToString()) > MaxPayloadBytes)
                return ApnsNotificationErrorStatusCode.InvalidPayloadSize;
            return ApnsNotificationErrorStatusCode.NoErrors;
        }
    }
}
