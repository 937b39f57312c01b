/*
 * Runs as a recurring job that loads scheduled communication events from the action service and,
 * for each event whose cron schedule next fires within the coming fifteen minutes, deserializes
 * the event's stored JSON payload. When the payload carries the required fields, the job executes
 * the communication action and then marks that schedule/event pair as handled. Progress is
 * reported once before the loop and once after it, with the count of actions executed.
 */
using System;
using System.Threading.Tasks;
using Attain.Contract.Configuration;
using Attain.Contract.Logging;
using Attain.Contract.Models.Communication;
using Attain.Core.Contract.Configuration;
using Attain.Module.Communication.Core.Services;
using Newtonsoft.Json;
using NCrontab;

namespace Attain.Core.Jobs
{
    [RecurringJob("job*communication-actions-scheduled-execute")]
    public class ScheduledCommunicationJob : RecurringJobBase
    {
        private readonly IActionService _actionService;

        public ScheduledCommunicationJob(
            IActionService actionService,
                ILog log,
                IRecurringJobProgressHandler progressHandler)
                : base(log, progressHandler)
        {
            // The service is the only dependency this class stores, so a missing one fails at
            // construction rather than partway through a run.
            _actionService = actionService ?? throw new ArgumentNullException(nameof(actionService));
        }

        protected override async Task OnExecuteAsync(
            IRecurringJobProgressHandler progress)
        {
            progress.Update("info", "Starting scheduled communication actions execution...", null);
            var scheduledEvents = await _actionService.GetScheduledEventsAsync(true);
            var totalExecuted = 0;
            foreach (var scheduledEvent in scheduledEvents)
            {
                // Nothing here catches exceptions, so a cron expression that fails to parse ends
                // the whole run.
                var schedule = CrontabSchedule.Parse(scheduledEvent.Schedule.Cron);
                var nextExecuteTime = DateTime.UtcNow;
                // This is the time from now until the schedule next fires. For example, "0 8 * *
                // 1" checked at Monday 07:50 UTC gives 10 minutes, and checked at 07:40 UTC gives
                // 20 minutes.
                var diff = schedule.GetNextOccurrence(nextExecuteTime) - nextExecuteTime;

                // The window runs up to 15 minutes 59 seconds, so the 10-minute case runs and the
                // 20-minute case is skipped. A "* * * * *" schedule is always under a minute away
                // and so always qualifies.
                if (diff.Days == 0 && diff.Hours == 0 && diff.Minutes <= 15 && scheduledEvent.Event != null)
                {
                    var eventData = JsonConvert.DeserializeObject<CommunicationEventData>(scheduledEvent.Event.EventData);

                    if (eventData == null)
                        continue;

                    // Recipients, action reference and original event JSON are required;
                    // ExternalRecipientsIds and RuleId pass through unchecked.
                    if (eventData.AccountIds?.Count > 0 && !string.IsNullOrEmpty(eventData.ActionInternalRef) && !string.IsNullOrEmpty(eventData.OriginalEventJsonData))
                    {
                        var triggeredBy = new Attain.Contract.Models.TriggeredByModel
                        {
                            AccountId = scheduledEvent.Event.TriggeredBy,
                            ProxyIndId = scheduledEvent.Event.ProxyId
                        };
                        await _actionService.ExecuteCommunicationActionAsync(eventData.AccountIds, eventData.ExternalRecipientsIds, eventData.ActionInternalRef, eventData.OriginalEventJsonData, scheduledEvent.Event.EventTypeRef, eventData.RuleId, triggeredBy);
                        // The event is marked handled only after the action call returns, so an
                        // exception from the call leaves it unmarked.
                        await _actionService.SetScheduledEventHandledAsync(scheduledEvent.Schedule.Id, scheduledEvent.Event.Id, true);
                        totalExecuted++;
                    }
                }
            }
            progress.Update("info", $"Completed: {totalExecuted} scheduled communication actions executed.", totalExecuted);
        }
    }
}
