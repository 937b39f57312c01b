// Stands in for FirebaseNet's IOSNotification (the notification body of an FCM message to iOS).
namespace FirebaseNet.Messaging
{
    public class IOSNotification : INotification
    {
        public string Title { get; set; }

        public string Body { get; set; }
    }
}
