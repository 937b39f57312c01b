// Stands in for FirebaseNet's INotification (the notification body of an FCM message).
namespace FirebaseNet.Messaging
{
    public interface INotification
    {
        string Title { get; set; }

        string Body { get; set; }
    }
}
