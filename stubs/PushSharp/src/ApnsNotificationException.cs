// Stands in for PushSharp.Apple's ApnsNotificationException (a notification the broker could not deliver).
using System;

namespace PushSharp.Apple
{
    public enum ApnsNotificationErrorStatusCode
    {
        NoErrors = 0,
        ProcessingError = 1,
        MissingDeviceToken = 2,
        InvalidToken = 8,
        Shutdown = 10,
        ConnectionError = 254,
        Unknown = 255
    }

    public class ApnsNotificationException : Exception
    {
        public ApnsNotificationException(ApnsNotificationErrorStatusCode errorStatusCode, ApnsNotification notification)
            : base("Apns notification error: '" + errorStatusCode + "'")
        {
            ErrorStatusCode = errorStatusCode;
            Notification = notification;
        }

        public ApnsNotificationErrorStatusCode ErrorStatusCode { get; private set; }

        public ApnsNotification Notification { get; set; }
    }
}
