/*
 * Declares notification work: listing and marking tiles for the current individual, registering
 * and cleaning up devices, and recomputing pending-approval and overdue notifications by
 * achievement or by individual. It also covers pushing device notifications, error alerts, mail
 * sending and chat message notices. The tile and device members come in both async and blocking
 * forms.
 */
namespace Attain.Core.Contract.Utility;

using Attain.Contract.Enums;
using Attain.Contract.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public interface INotificationsUtilityService : IUtilityService, IServiceWithCache
{
    /* notification for current user */
    Task<ICollection<NotificationTileModel>> GetListForCurrentIndividualAsync();

    Task<bool> SetDismissedAsync(NotificationTileModel notification);
    Task<bool> SetReadAsync(NotificationTileModel notification);
    Task<bool> SetFlaggedAsync(NotificationTileModel notification);
    Task<int> ClearAllNotificationsAsync();

    /* media */
    Task RegisterDeviceAsync(string token, DeviceType deviceType);
    /// <summary>
    /// The expiry window is given as a whole number of days.
    /// </summary>
    Task CleanupExpiredDevicesAsync(int deviceTimespanDays);
    Task CleanupExpiredDeviceAsync(string deviceToken);

    /* notification for current user */
    ICollection<NotificationTileModel> GetListForCurrentIndividual();

    bool SetDismissed(NotificationTileModel notification);
    bool SetRead(NotificationTileModel notification);
    bool SetFlagged(NotificationTileModel notification);
    int ClearAllNotifications();

    /* media */
    void RegisterDevice(string token, DeviceType deviceType);
    void CleanupExpiredDevices(int deviceTimespanDays);
    void CleanupExpiredDevice(string deviceToken);

    /// <summary>
    /// The ByIndividual updates return a List&lt;int&gt; while the ByAchievement updates return
    /// void; withPushNotifications defaults to false in all six.
    /// </summary>
    void UpdatePendingApprovalNotificationsByAchievement(int achId, bool withPushNotifications = false);
    List<int> UpdatePendingApprovalNotificationByIndividual(int managerIndId, bool withPushNotifications = false);

    List<int> UpdateAchEndDatesOverdueNotificationByIndividual(int individualId, bool withPushNotifications = false);
    List<int> UpdateAchIndicatorsOverdueNotificationByIndividual(int individualId, bool withPushNotifications = false);
    void UpdateAchEndDatesOverdueNotificationByAchievement(int achId, bool withPushNotifications = false);
    void UpdateAchIndicatorsOverdueNotificationByAchievement(int achId, bool withPushNotifications = false);

    void PushDeviceNotifications(int indId);

    void SendErrorAlert(string alertDescription);
    void SendErrorAlert(Exception error);
    Task SendErrorAlertAsync(Exception error);
    /// <summary>
    /// This overload carries request context along with the exception: level, frontend, remote
    /// address, user agent, time, and nullable account and proxy ids.
    /// </summary>
    void SendErrorAlert(Exception error, string level, string frontend, string remoteAddress, string userAgent, DateTime time, int? accountId, int? proxyId);
    /// <summary>
    /// Takes a collection of error strings instead of an exception.
    /// </summary>
    void SendErrorAlertNoJob(ICollection<string> errors);

    /// <summary>
    /// suppressTrace and highPriority default to false and replyTo to null, so a basic call needs
    /// only to, from, subject and message; the outcome comes back as a NotificationSendingStatus
    /// value.
    /// </summary>
    NotificationSendingStatus SendMail(string to, string from, string subject, string message, bool suppressTrace = false, bool highPriority = false, string replyTo = null);

    /// <summary>
    /// Takes the account ids to notify, the chat id string and the achievement id.
    /// </summary>
    void NewChatMessagesNotification(List<int> accountIds, string chatId, int achId);
}
