/*
 * Utility-level counterpart of the action service contract. It offers each operation twice, once
 * as a task-returning method and once as a blocking method with the same parameters. Callers that
 * cannot await can therefore use the synchronous form, which returns the plain result instead of a
 * Task.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Module.Communication.Core.Utility
{
    public interface IActionUtilityService : ICommunicationCoreUtilityService, IServiceWithCache
    {

        Task<IEnumerable<ScheduledEventModel>> GetScheduledEventsAsync(bool onlyPending);

        Task SetScheduledEventHandledAsync(int scheduleId, int eventId, bool handled);
        Task ExecuteCommunicationActionAsync(List<int> accountIds, List<int> externalRecipientsIds, string actionInternalRef, string eventJsonData, string eventType, int ruleId, TriggeredByModel triggeredBy);

        /// <summary>
        /// The synchronous methods follow in the same order and with the same parameters as the
        /// asynchronous ones above.
        /// </summary>
        IEnumerable<ScheduledEventModel> GetScheduledEvents(bool onlyPending);

        void SetScheduledEventHandled(int scheduleId, int eventId, bool handled);
        void ExecuteCommunicationAction(List<int> accountIds, List<int> externalRecipientsIds, string actionInternalRef, string eventJsonData, string eventType, int ruleId, TriggeredByModel triggeredBy);
    }
}
