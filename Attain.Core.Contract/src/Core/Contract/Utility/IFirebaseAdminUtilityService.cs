/*
 * Declares Firebase push delivery: visible notifications, with or without a badge count, and
 * silent pushes for badges, data, sync, purge, chat refresh and achievement sync. Every member is
 * asynchronous, returns a string and takes the account's unique Guid.
 */
using Attain.Contract.Enums;
using FirebaseNet.Messaging;

namespace Attain.Core.Contract.Utility;

public interface IFirebaseAdminUtilityService : IUtilityService, IServiceWithCache
{
	Task<string> Push(string to, INotification notification, Guid accountUniqueId);

	Task<string> Push(string to, INotification notification, int count, Guid accountUniqueId);

	Task<string> PushSilentBadge(string to, int count, Guid accountUniqueId, DeviceType deviceType);

	Task<string> PushSilentData(string to, string title, string content, int newsId, int count, Guid accountUniqueId, DeviceType deviceType, IDictionary<string, string> data);

	Task<string> PushRefreshNotifications(string to, Guid accountUniqueId, IDictionary<string, string> data, INotification notification);

	Task<string> PushSilentReferenceDataSync(string to, Guid accountUniqueId);

	Task<string> PushSilentSync(string to, Guid accountUniqueId);

	Task<string> PushSilentPurge(string to, Guid accountUniqueId, bool withAccount = false);

	Task<string> PushSilentRefreshChat(string to, string chatId, int achId, Guid accountUniqueId);

	/// <summary>
	/// Achievement sync takes an array of achievement ids together with an allDetail flag.
	/// </summary>
	Task<string> PushSilentAchSync(string to, int[] achIds, bool allDetail, Guid accountUniqueId);
}
