// Stands in for PushSharp's ApnsNotificationException (APNs refused one notification).
namespace PushSharp.Apple
{
    public enum ApnsNotificationErrorStatusCode
    {
        NoErrors = 0,
        ProcessingError = 1,
        MissingDeviceToken = 2,
        MissingTopic = 3,
        MissingPayload = 4,
        InvalidTokenSize = 5,
        InvalidTopicSize = 6,
        InvalidPayloadSize = 7,
        InvalidToken = 8,
        Shutdown = 10,
        Unknown = 255
    }

    public class ApnsNotificationException : Exception
    {
        public ApnsNotificationException(ApnsNotificationErrorStatusCode errorStatusCode, ApnsNotification notification)
            : base($"Apns notification error: '{errorStatusCode}'")
        {
            ErrorStatusCode = errorStatusCode;
            Notification = notification;
        }

        public ApnsNotificationErrorStatusCode ErrorStatusCode { get; }

        public ApnsNotification Notification { get; }
    }
}
