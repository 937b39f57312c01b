/*
 * A recurring job that deletes expired device tokens through the notifications service. The age
 * limit in days comes from settings, and ResolveTimespanDays replaces any missing or non-positive
 * value with the 90-day default. The chosen value is passed to the cleanup and reported on
 * completion.
 */
using System;
using System.Threading.Tasks;
using Attain.Contract;
using Attain.Contract.Configuration;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Services;
using ILog = Attain.Contract.Logging.ILog;

namespace Attain.Core.Jobs
{
    [RecurringJob("job*auto-device-token-cleanup")]
    public class DeviceTokenCleanupJob : RecurringJobBase
    {
        public const int DefaultTimespanDays = 90;

        private readonly INotificationsService _notificationsService;
        private readonly ISettingsService _settingsService;

        public DeviceTokenCleanupJob(
            INotificationsService notificationsService,
            ISettingsService settingsService,
            ILog log,
            IRecurringJobProgressHandler progressHandler)
            : base(log, progressHandler)
        {
            _notificationsService = notificationsService ?? throw new ArgumentNullException(nameof(notificationsService));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        }

        /// <summary>
        /// Here are some worked cases. A null input gives 90, as do 0 and -5. An input of 30 gives
        /// 30.
        /// </summary>
        public static int ResolveTimespanDays(int? configured)
        {
            return configured.HasValue && configured.Value > 0 ? configured.Value : DefaultTimespanDays;
        }

        protected override async Task OnExecuteAsync(IRecurringJobProgressHandler progress)
        {
            progress.Update("info", "Starting device token cleanup...");

            // GetSetting returns an int, so the value always arrives with HasValue set. A value of
            // 0 or below still falls back to DefaultTimespanDays.
            var deviceTimespanDays = ResolveTimespanDays(_settingsService.GetSetting<int>(x => x.DeviceTokenTimespanDays));

            await _notificationsService.CleanupExpiredDevicesAsync(deviceTimespanDays);
            // The day count also goes to Update as a separate argument alongside the message text.
            progress.Update("info", $"Completed: expired device tokens older than {deviceTimespanDays} days cleaned up.", deviceTimespanDays);
        }
    }
}
