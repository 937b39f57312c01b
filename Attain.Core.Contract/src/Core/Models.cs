/*
 * NotificationSendingStatus and EventStatus start at 1, so their default value 0 matches no
 * member; EventType starts at Unknown, which is 0.
 */
namespace Attain.Core {
  public enum NotificationSendingStatus {
    Success = 1,
    Error,
    Disabled
  }
  public enum EventStatus {
    Created = 1,
    Sent,
    Error,
    EmailOff,
    PushOff,
    Read
  }
  public enum EventType {
    Unknown,
    Mail,
    iOS,
    Android,
    Web,
    MacOS
  }
}
