/*
 * Declares push sending to device tokens, either singly, in a batch paired with DeviceType, or as
 * a silent badge count, plus a call that waits for the notifications queue.
 */
namespace Attain.Core.Contract.Utility;

using Attain.Contract.Enums;
using System.Collections.Generic;

public interface IPushSharpUtilityService : IUtilityService, IServiceWithCache
{
    void PushNotifications(ICollection<KeyValuePair<string, DeviceType>> deviceTokens, string action, string message, int badge);
    void PushNotification(string deviceToken, DeviceType deviceType, string title, string message, int badge);
    void PushSilentBadge(string deviceToken, DeviceType deviceType, int badge);

    void WaitForNotificationsQueueComplete();
}
