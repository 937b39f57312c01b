// Stands in for PushSharp.Core's broker event delegates (a notification sent, a notification failed).
using System;

namespace PushSharp.Core
{
    public delegate void NotificationSuccessDelegate<TNotification>(TNotification notification);

    public delegate void NotificationFailureDelegate<TNotification>(TNotification notification, AggregateException exception);
}
