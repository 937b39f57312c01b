/*
 * Handles notifications for the current individual and account, and devices registered for them,
 * as a scoped service. Each method passes its arguments to Utility.Notifications, except
 * SendNotificationsAsync, which calls Utility.Communication synchronously. The class is declared
 * for export under INotificationsService and ICoreService with DependencyScope.Scoped. No state is
 * held here.
 */
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services
{

	[ServiceFilter]
	[ServiceExport(typeof(INotificationsService), typeof(ICoreService), DependencyScope.Scoped)]
	public class NotificationsService : CoreService, INotificationsService
	{
		public NotificationsService(CoreDependencies coreDependencies) : base(coreDependencies) { }

		[LogBefore("register a device token '{token}' for notifications")]
		public async Task<ICollection<NotificationTileModel>> GetListForCurrentIndividualAsync()
		{
			return await Utility.Notifications.GetListForCurrentIndividualAsync();
		}

		[LogBefore("mark notification #{notification.Id} as dismissed for current individual")]
		public async Task<bool> SetDismissedAsync(NotificationTileModel notification)
		{
			return await Utility.Notifications.SetDismissedAsync(notification);
		}

		[LogBefore("mark notification #{notification.Id} as read for current individual")]
		public async Task<bool> SetReadAsync(NotificationTileModel notification)
		{
			return await Utility.Notifications.SetReadAsync(notification);
		}

		[LogBefore("mark notification #{notification.Id} as flagged for current individual")]
		public async Task<bool> SetFlaggedAsync(NotificationTileModel notification)
		{
			return await Utility.Notifications.SetFlaggedAsync(notification);
		}

		[LogBefore("clear all notifications for current account")]
		public async Task<int> ClearAllNotificationsAsync()
		{
			// Returns the int produced by ClearAllNotificationsAsync.
			return await Utility.Notifications.ClearAllNotificationsAsync();
		}

		[LogBefore("register a '{deviceType}' device with token '{token}' for current account")]
		public async Task RegisterDeviceAsync(string token, DeviceType deviceType)
		{
			await Utility.Notifications.RegisterDeviceAsync(token, deviceType);
		}

		[LogBefore("revoke device with token '{token}'")]
		public async Task RevokeDeviceAsync(string token)
		{
			await Utility.Notifications.CleanupExpiredDeviceAsync(token);
		}

		[LogBefore("clean up all devices expired before '{deviceTimespanDays}' days")]
		public async Task CleanupExpiredDevicesAsync(int deviceTimespanDays)
		{
			await Utility.Notifications.CleanupExpiredDevicesAsync(deviceTimespanDays);
		}

		[LogBefore("send error alert email, message: {ex.Message}")]
		public async Task SendErrorAlertAsync(Exception ex)
		{
			await Utility.Notifications.SendErrorAlertAsync(ex);
		}

		[LogBefore("send notifications for events: {eventIds}")]
		public async Task SendNotificationsAsync(IList<int> eventIds)
		{
			// SendNotifications is not awaited and returns nothing, so it finishes before this
			// method returns.
			Utility.Communication.SendNotifications(eventIds);
			// Keeps the method async with a completed task, since the call above has no task to
			// await.
			await Task.CompletedTask;
		}
	}
}
