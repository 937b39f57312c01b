/*
 * Declares notifications for the current individual: listing, dismiss, read and flag state,
 * clearing, device registration, revocation and cleanup, error alerts, and sending by event id.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Contract.Services
{
    public interface INotificationsService : ICoreService, IServiceWithCache
    {
        Task<ICollection<NotificationTileModel>> GetListForCurrentIndividualAsync();

        Task<bool> SetDismissedAsync(NotificationTileModel notification);
        Task<bool> SetReadAsync(NotificationTileModel notification);
        Task<bool> SetFlaggedAsync(NotificationTileModel notification);

        /// <summary>
        /// Clearing returns an int rather than a bool.
        /// </summary>
        Task<int> ClearAllNotificationsAsync();

        Task RegisterDeviceAsync(string token, DeviceType deviceType);

        Task RevokeDeviceAsync(string token);

        /// <summary>
        /// The timespan is given as a whole number of days.
        /// </summary>
        Task CleanupExpiredDevicesAsync(int deviceTimespanDays);

        Task SendErrorAlertAsync(Exception ex);

        Task SendNotificationsAsync(IList<int> eventIds);
    }
}
