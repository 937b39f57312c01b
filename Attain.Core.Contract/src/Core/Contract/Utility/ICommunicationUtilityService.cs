/*
 * Declares outbound messaging: email, mobile push and badge updates, notifications by event id,
 * and performance and error alerts. The email and push senders report their outcome as
 * NotificationSendingStatus or EventStatus values, while the alert and test senders return
 * nothing.
 */
using Attain.Contract.Enums;
using Attain.Core.Contract.Configuration;
using Attain.Storage.Entities;

namespace Attain.Core.Contract.Utility;

public interface ICommunicationUtilityService : IUtilityService, IServiceWithCache
{
	void SendNotification(int eventId);

	void SendNotifications(IList<int> eventIds);

	/// <summary>
	/// Only to, from, subject and message are required; trace suppression, high priority and a
	/// reply-to address are opt-in and off by default.
	/// </summary>
	NotificationSendingStatus SendMail(string to, string from, string subject, string message, bool suppressTrace = false, bool highPriority = false, string replyTo = null);

	EventStatus SendEmailNotification(string action, string recipient, string sender, string title, string content, string replyTo = null);

	EventStatus PushNotification(string action, int accId, string recipient, string title, string content, DeviceType deviceType, Guid accountUniqueId, string data = null);

	EventStatus PushSilentBadge(string deviceToken, DeviceType deviceType, string title, string content, int newsId, int count, Guid accountUniqueId, IDictionary<string, string> data = null);

	/// <summary>
	/// Carries the timing of a measured call together with its request and caller context; the
	/// account, proxy and correlation ids are optional, and suppressed defaults to 0.
	/// </summary>
	void SendMailAlert(int layer,
		string component,
		string method,
		TimeSpan performance,
		string frontend,
		string remoteAddress,
		string userAgent,
		DateTime time,
		int? accountId = null,
		int? proxyId = null,
		Guid? correlationId = null,
		int suppressed = 0);

	ThresholdStore GetPerformanceThresholds();

	/// <summary>
	/// Error alerts have three overloads: a plain description with an optional correlation id, a
	/// bare exception, or an exception with level, request details, time and optional account and
	/// proxy ids.
	/// </summary>
	void SendErrorAlert(string alertDescription, Guid? correlationId = null);

	void SendErrorAlert(Exception error);

	void SendErrorAlert(Exception error,
		string level, // To be used with AttainConfiguration.Status.Web.X (Nlog Levels). e.g AttainConfiguration.Status.Web.Error, AttainConfiguration.Status.Web.Fatal
		string frontend,
		string remoteAddress,
		string userAgent,
		DateTime time,
		int? accountId = null,
		int? proxyId = null);

	void SendErrorAlertNoJob(ICollection<string> errors);

	void SynchroBadge(IList<int> alertIds);

	/// <summary>
	/// Badge and notification test senders come in two parallel forms, one named for PushSharp,
	/// each taking a device token or address, a count and a DeviceType.
	/// </summary>
	void SendMobileBadgeAlertsTest(string token, DeviceType deviceType, int count);

	void SendMobilePushSharpBadgeAlertsTest(string token, DeviceType deviceType, int count);

	void SendMobileNotificationTest(string to, string subject, string message, int count, DeviceType deviceType);

	void SendPushSharpNotificationTest(string to, string subject, string message, int count, DeviceType deviceType);

	void SendMobileRefreshChat(string to, Guid accountUniqueId, string chatId, int achId);

	void SendMobileRefreshNotifications(string to, Guid accountUniqueId, List<string> categories, SYSNotification sysNotification, DeviceType deviceType);
}
