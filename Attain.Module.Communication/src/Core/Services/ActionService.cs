/*
 * Scoped facade that exposes the scheduled-event and communication-action operations as
 * IActionService. Each method awaits the same-named method on the injected IActionUtilityService
 * and returns its result unchanged. The only addition is a LogBefore message whose placeholders
 * name the call's parameters.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Configuration;
using Attain.Module.Communication.Core.Utility;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Module.Communication.Core.Services;

/// <summary>
/// Exported both as IActionService and as ICoreService with DependencyScope.Scoped.
/// </summary>
[ServiceExport(typeof(IActionService), typeof(ICoreService), DependencyScope.Scoped)]
[ServiceFilter]
public class ActionService : CommunicationCoreService, IActionService
{
    private readonly IActionUtilityService _actionUtilityService;

    public ActionService(CommunicationCoreDependencies dependencies, IActionUtilityService actionUtilityService)
        : base(dependencies)
    {
        _actionUtilityService = actionUtilityService;
    }

    [LogBefore("get list of scheduled events.")]
    public async Task<IEnumerable<ScheduledEventModel>> GetScheduledEventsAsync(bool onlyPending) =>
        await _actionUtilityService.GetScheduledEventsAsync(onlyPending);

    [LogBefore("set schedule ID='{scheduleId}' to event ID='{eventId}' link Handled='{handled}'.")]
    public async Task SetScheduledEventHandledAsync(int scheduleId, int eventId, bool handled) =>
        await _actionUtilityService.SetScheduledEventHandledAsync(scheduleId, eventId, handled);

    /// <summary>
    /// The event JSON, event type, rule ID and triggering user are passed through untouched. The
    /// utility service decides how the action is run for the listed account IDs and external
    /// recipient IDs.
    /// </summary>
    [LogBefore("executes communication action internalRef='{actionInternalRef}' with eventJsonData='{eventJsonData}', event type='{eventType}' and rule Id='{ruleId}'.")]
    public async Task ExecuteCommunicationActionAsync(List<int> accountIds, List<int> externalRecipientsIds, string actionInternalRef, string eventJsonData, string eventType, int ruleId, TriggeredByModel triggeredBy) =>
        await _actionUtilityService.ExecuteCommunicationActionAsync(accountIds, externalRecipientsIds, actionInternalRef, eventJsonData, eventType, ruleId, triggeredBy);
}
