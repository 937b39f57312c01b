/*
 * Recurring job that runs the hub synchronization and then, for each returned update, registers an
 * update event and passes that event to the rules check. Progress is reported at the start, after
 * synchronization with the item count, and at the end with counts of registered and failed items.
 * A failure while handling one item is caught, logged and counted, so the loop goes on with the
 * next item. An exception thrown by SynchronizeAsync itself is not caught here.
 */
using Attain.Core.Contract;
using Attain.Contract.Configuration;
using Attain.Contract.Logging;
using Attain.Contract.Models;
using Attain.Module.Hub.Core.Services;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Module.Hub.Jobs
{
    [RecurringJob("job*integrated-systems-sync")]
    public class HubSyncJob : global::Attain.Core.Contract.Configuration.RecurringJobBase
    {
        private readonly IHubObjectService _hubObjectService;
        private readonly ICoreServices _coreServices;

        public HubSyncJob(
            IHubObjectService hubObjectService,
            ICoreServices coreServices,
            ILog log,
            IRecurringJobProgressHandler progressHandler)
            : base(log, progressHandler)
        {
            _hubObjectService = hubObjectService ?? throw new ArgumentNullException(nameof(hubObjectService));
            _coreServices     = coreServices     ?? throw new ArgumentNullException(nameof(coreServices));
        }

        protected override async Task OnExecuteAsync(IRecurringJobProgressHandler progress)
        {
            progress.Update("info", "Starting integrated systems synchronization...", null);

            var synchronized = await _hubObjectService.SynchronizeAsync();
            // A null result becomes an empty list, so the job finishes with all counts at zero.
            var results = synchronized?.ToList() ?? new System.Collections.Generic.List<UpdateModel<HubObjectItemModel>>();

            progress.Update("info", $"Synchronized {results.Count} integrated system objects; registering their events.", results.Count);

            int registered = 0, failed = 0;

            foreach (var item in results)
            {
                // Computed before the try block so that the catch block can log them; a null item
                // logs as ID=0 and "(unknown)".
                var id        = item?.Item?.Id ?? 0;
                var sourceRef = item?.Item?.SourceRef ?? "(unknown)";

                try
                {
                    // A null item is skipped. It is counted as neither registered nor failed,
                    // although it is included in results.Count.
                    if (item == null) continue;

                    Log.Info($"Hub job synchronized object ID={id} of type '{sourceRef}' finding {item.Changes?.Count ?? 0} changes.");

                    var triggeredEvent = await _coreServices.Events.RegisterUpdateEventAsync(item);

                    // With no event id the item gets a warning and is counted in neither total, so
                    // registered plus failed can be less than results.Count.
                    if (!triggeredEvent.HasValue)
                    {
                        progress.Update("warning", $"No integrated-systems-synchronized event registered for object ID={id} ('{sourceRef}').", item);
                        continue;
                    }

                    Log.Info($"Hub job registered event ID={triggeredEvent} in Rules Engine.");
                    // registered is increased only after the rules check finishes; an exception
                    // here counts the item as failed.
                    await _coreServices.Rules.CheckEventAsync(triggeredEvent, item);
                    registered++;
                }
                catch (Exception ex)
                {
                    failed++;
                    Log.Error(ex, $"Error registering the synchronization event for object ID={id} ('{sourceRef}'): {ex.Message}");
                }
            }

            progress.Update("info", $"Completed: {results.Count} integrated system objects synchronized, {registered} events registered, {failed} failed.", results.Count);
        }
    }
}
