// Stands in for FirebaseNet's AndroidNotification (the notification body of an FCM message to Android).
namespace FirebaseNet.Messaging
{
    public class AndroidNotification : INotification
    {
        public string Title { get; set; }

        public string Body { get; set; }

        public string Tag { get; set; }

        public string Icon { get; set; }
    }
}
