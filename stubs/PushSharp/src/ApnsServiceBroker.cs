// Stands in for PushSharp.Apple's ApnsServiceBroker (queues notifications and sends them to APNs).
// Apple is not reached from here: each notification queued while the broker runs is appended as a
// JSON line to the outbox file (ATTAIN_PUSH_OUTBOX, else apns-outbox.jsonl in the temp folder), and
// OnNotificationSucceeded is raised; one without a device token fails as APNs would refuse it.
using System;
using System.IO;
using Newtonsoft.Json;
using PushSharp.Core;

namespace PushSharp.Apple
{
    public class ApnsServiceBroker
    {
        static readonly object outboxLock = new object();

        public ApnsServiceBroker(ApnsConfiguration configuration)
        {
            Configuration = configuration;
        }

        public ApnsConfiguration Configuration { get; private set; }

        public bool IsStarted { get; private set; }

        public event NotificationSuccessDelegate<ApnsNotification> OnNotificationSucceeded;

        public event NotificationFailureDelegate<ApnsNotification> OnNotificationFailed;

        public static string OutboxPath =>
            Environment.GetEnvironmentVariable("ATTAIN_PUSH_OUTBOX") ?? Path.Combine(Path.GetTempPath(), "apns-outbox.jsonl");

        public void Start()
        {
            IsStarted = true;
        }

        public void Stop()
        {
            IsStarted = false;
        }

        public void QueueNotification(ApnsNotification notification)
        {
            if (!IsStarted)
                throw new InvalidOperationException("The broker is not started.");

            if (string.IsNullOrEmpty(notification.DeviceToken))
            {
                var error = new ApnsNotificationException(ApnsNotificationErrorStatusCode.MissingDeviceToken, notification);
                OnNotificationFailed?.Invoke(notification, new AggregateException(error));
                return;
            }

            var line = JsonConvert.SerializeObject(new
            {
                host = Configuration.Host,
                port = Configuration.Port,
                identifier = notification.Identifier,
                deviceToken = notification.DeviceToken,
                expiration = notification.Expiration,
                payload = notification.Payload,
                queuedUtc = DateTime.UtcNow
            });
            lock (outboxLock)
                File.AppendAllText(OutboxPath, line + Environment.NewLine);

            OnNotificationSucceeded?.Invoke(notification);
        }
    }
}
