/*
 * Serves scheduled-event links and runs communication actions; the async methods wrap synchronous
 * ones. GetScheduledEvents maps each link row through ToScheduledEventModel, and
 * SetScheduledEventHandled flips a link's Handled flag. ExecuteCommunicationAction takes several
 * steps. It reads the reply-to, override-recipient and sender values from the event JSON, chosen
 * by event type. It then loads account and external recipients by id and finds the action by
 * internal ref. Finally it passes everything to the handler obtained from the lazily resolved
 * factory.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Configuration;
using Attain.Core.Contract.Aspects;
using Attain.Module.Communication.Configuration;
using Attain.Module.Communication.Storage.Entities;
using Attain.Module.Communication.Storage;
using Attain.Storage.Entities;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;
using Attain.Module.Communication.Core.Utility;

namespace Attain.Module.Communication.Core.Utility;

[ServiceExport(typeof(IActionUtilityService), typeof(ICommunicationCoreUtilityService))]
[ServiceFilter]
public class ActionUtilityService : CommunicationCoreUtilityService, IActionUtilityService
{
    /// <summary>
    /// Wrapped in Lazy, so the factory is resolved only on the first access through ActionHandlers,
    /// not at construction.
    /// </summary>
    private readonly Lazy<CommunicationActionHandlerFactory> _lazyCommunicationActionHandlerFactory;
    protected E2MConverter E2M { get; set; }

    CommunicationActionHandlerFactory ActionHandlers => _lazyCommunicationActionHandlerFactory.Value;

    public ActionUtilityService(CommunicationCoreDependencies dependencies, E2MConverter e2m, Lazy<CommunicationActionHandlerFactory> lazyCommunicationActionHandlerFactory) : base(dependencies)
    {
        E2M = e2m;
        _lazyCommunicationActionHandlerFactory = lazyCommunicationActionHandlerFactory;
    }

    [LogBefore("get list of scheduled events.")]
    public async Task<IEnumerable<ScheduledEventModel>> GetScheduledEventsAsync(bool onlyPending)
    {
        // The query runs synchronously on the calling thread; Task.FromResult only wraps the
        // finished list.
        return await Task.FromResult(GetScheduledEvents(onlyPending));
    }
    
    [LogBefore("set schedule ID='{scheduleId}' to event ID='{eventId}' link Handled='{handled}'.")]
    public async Task SetScheduledEventHandledAsync(int scheduleId, int eventId, bool handled)
    {
        // Task.Run moves the synchronous database work onto a thread-pool thread.
        await Task.Run(() => { SetScheduledEventHandled(scheduleId, eventId, handled); });
    }

    [LogBefore(@"executes communication action internalRef='{actionInternalRef}' with eventJsonData='{eventJsonData}', event type='{eventType}' and rule Id='{ruleId}'.")]
    public async Task ExecuteCommunicationActionAsync(List<int> accountIds, List<int> externalRecipientsIds, 
        string actionInternalRef, string eventJsonData, string eventType, int ruleId, TriggeredByModel triggeredBy)
    {
        await Task.Run(()  => { ExecuteCommunicationAction(accountIds, externalRecipientsIds,
            actionInternalRef, eventJsonData, eventType, ruleId, triggeredBy); });
    }

    public IEnumerable<ScheduledEventModel> GetScheduledEvents(bool onlyPending)
    {
        var output = new List<ScheduledEventModel>();
        // When onlyPending is false the filter passes every row; when true it keeps only unhandled
        // links.
        var existing = Db.Set<COMScheduleToEvent>().Where(x => !onlyPending || x.Handled == false).ToList();
        if (existing.Any())
        {
            foreach (var link in existing)
            {
                // Each link triggers two more lookups (schedule and event), so N links cost 2N
                // extra queries.
                output.Add(link.ToScheduledEventModel(Db));
            }
        }

        return output;
    }

    public void SetScheduledEventHandled(int scheduleId, int eventId, bool handled)
    {
        // The query matches only a row whose flag is the opposite of the target. A link already in
        // the requested state is not found, so nothing is saved.
        var existing = Db.Set<COMScheduleToEvent>().FirstOrDefault(x => x.ScheduleId == scheduleId && x.EventId == eventId && x.Handled == !handled);

        if (existing != null)
        {
            existing.Handled = handled;
            Db.Entry(existing).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
            Db.SaveChanges();
        }
    }

    public void ExecuteCommunicationAction(List<int> accountIds, List<int> externalRecipientsIds,
        string actionInternalRef, string eventJsonData, string eventType, int ruleId, TriggeredByModel triggeredBy)
    {
        // Preparing default values for some profile properties
        var updatesEmail = Db.Set<REFSetting>().GetSetting<string>(x => x.UpdatesEmail);
        // Profile senders and replyTo properties
        string replyTo = null;
        // Set only for "ach-summary-generated" events, and passed to the handler along with the
        // recipient lists.
        string overrideRecipient = null;

        // Preparing data for communication handler
        if (eventType == "ach-updated")
        {
            var eventContent = JsonConvert.DeserializeObject<UpdateModel<IdModel>>(eventJsonData);
            var achId = eventContent.Item.Id;
        }

        else if (eventType == "note-added")
        {
            var eventContent = JsonConvert.DeserializeObject<CreateModel<IdModel>>(eventJsonData);
            // Value throws when the payload has no AchId, so the action stops before any
            // recipients are loaded.
            var achId = eventContent.AchId!.Value;
        }

        else if (eventType == "note-updated")
        {
            var eventContent = JsonConvert.DeserializeObject<UpdateModel<IdModel>>(eventJsonData);
            var achId = eventContent.AchId;
        }

        else if (eventType == "ach-summary-generated")
        {
            var eventContent = JsonConvert.DeserializeObject<CreateModel<AchSummaryGeneratedModel>>(eventJsonData);
            var indId = eventContent.IndId!.Value;
            overrideRecipient = eventContent.Item.OverrideRecipientEmail;
            // A non-blank sender from the payload replaces the settings value after trimming.
            if (!string.IsNullOrWhiteSpace(eventContent.Item.Sender)) updatesEmail = eventContent.Item.Sender.Trim();
        }

        else if (eventType == "users-provisioned")
        {
            var eventContent = JsonConvert.DeserializeObject<CreateModel<IdModel>>(
                eventJsonData); // user id is the model id, random note id
        }

        else if (eventType == "ach-summary-report")
        {
            // not currently implemented
        }

        else if (eventType == "support-ticket-created")
        {
            var eventContent = JsonConvert.DeserializeObject<CreateModel<SupportTicketCreatedModel>>(
                eventJsonData); // support ticket id is the model id, random note id
            // A blank ReplyTo keeps the null default.
            if (!string.IsNullOrWhiteSpace(eventContent.Item.ReplyTo)) replyTo = eventContent.Item.ReplyTo.Trim();
        }

        else if (eventType == "password-reset-requested" || eventType == "password-reset-confirmation")
        {
            // The password-reset payload is read as the model itself, not wrapped in CreateModel.
            var eventContent = JsonConvert.DeserializeObject<AccountPasswordResetCreatedModel>(eventJsonData);
            if (!string.IsNullOrWhiteSpace(eventContent.ReplyTo)) replyTo = eventContent.ReplyTo.Trim();
        }

        else
        {
#pragma warning disable CA1848
            // An unknown event type is logged and ends the method before any recipient lookup or
            // handler call. The "users-provisioned" and "ach-summary-report" types fall through
            // with default values and still reach the handler.
            Log.Warning($"Unhandled eventType: \"{eventType}\" in HandleCommunicationAction.");
            return;
        }

        // Preparing recipients list
        var personRecipients = new List<CORAccount>();
        // A null or empty id list gives an empty recipient list; ids with no matching account are
        // skipped silently.
        if (accountIds?.Count > 0)
        {
            foreach (var accountId in accountIds)
            {
                var existing = Db.Set<CORAccount>().FirstOrDefault(x => x.Id == accountId);
                if (existing != null)
                    personRecipients.Add(existing);
            }
        }

        var externalRecipients = new List<RULActToExt>();
        // External recipient ids are resolved the same way, one query per id, and missing rows are
        // dropped.
        if (externalRecipientsIds?.Count > 0)
        {
            foreach (var externalRecipientId in externalRecipientsIds)
            {
                var existing = Db.Set<RULActToExt>().FirstOrDefault(x => x.Id == externalRecipientId);
                if (existing != null)
                    externalRecipients.Add(existing);
            }
        }

        // If no action has this internal ref, reading action.InternalRef on the next line throws.
        var action = Db.Set<REFAction>().FirstOrDefault(x => x.InternalRef == actionInternalRef)!;
        var handler = ActionHandlers.Get(action.InternalRef);
        // When the factory has no handler for the ref, the call is skipped and the method ends
        // quietly.
        handler?.HandleAction(personRecipients, externalRecipients, ruleId, action, overrideRecipient, replyTo, eventJsonData,
            eventType, updatesEmail, triggeredBy);
    }
}
