/*
 * Runs a rules-engine communication action for one triggered event. HandleAction decodes the event
 * JSON by event type to find an achievement, individual, account, sender or reply-to address, and
 * checks that the people involved have active, live accounts. It then turns the rule's "who"
 * keywords into individual ids and loads the matching accounts plus the rule's external addresses.
 * Mute, timeframe and schedule settings are layered from site to organization to account, each
 * lower level applying only when the level above is customizable or absent. Entries without a
 * schedule are sent at once through the handler chosen by action reference, and scheduled ones are
 * saved as system events linked to their schedule.
 */
using Attain.Module.Communication.Configuration;
using Attain.Module.Communication.Models;
using Attain.Module.Communication.Storage;
using Attain.Module.Communication.Storage.Entities;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Linq.Expressions;
using Attain.Contract;
using Attain.Contract.Logging;
using Attain.Contract.Models;
using Attain.Contract.Models.Communication;
using Attain.Core.Contract;
using NCrontab;
using Newtonsoft.Json;
using Attain.Contract.Enums;

namespace Attain.Module.Communication.Core
{
    [RulesEngineActionExport(ActionCategory.Communication)]
    public class CommunicationActionHandler : IRulesEngineActionHandler
    {
        /// <summary>
        /// The context is built on first use of Db, so constructing the handler does not create
        /// one.
        /// </summary>
        private readonly Lazy<CommunicationDbContext> _lazyDb;
        private readonly ExportFactory<ILog> _logService;
        /// <summary>
        /// Maps an action internal reference to the handler that actually sends; Get can yield
        /// null, so every call through it uses ?. and an unknown reference sends nothing.
        /// </summary>
        private readonly CommunicationActionHandlerFactory ActionHandlers;

        private CommunicationDbContext Db { get => _lazyDb.Value; }
        protected ILog Log => _logService.Value;
        protected E2MConverter E2M { get; set; }

        private List<COMSettingOrganization> _cachedOrganizationSettings = new();

        public CommunicationActionHandler(CommunicationCoreDependencies coreDependencies, Lazy<CommunicationDbContext> lazyDb, E2MConverter e2M, CommunicationActionHandlerFactory actionHandlers )
        {
            _logService = coreDependencies.AsyncLogFactory;
            _lazyDb = lazyDb;
            E2M = e2M;
            ActionHandlers = actionHandlers;
        }

        /// <summary>
        /// whos holds recipient keywords; inds and accs are the caller's lists and are extended in
        /// place, so the caller sees the added ids afterwards. Nothing is returned: every failure
        /// ends in the outer catch and is logged, not rethrown.
        /// </summary>
        public void HandleAction(int? jobId, List<string> whos, List<int> inds, List<int> accs, string eventType, string eventJsonData, string? actionRef, int ruleId, TriggeredByModel? triggeredBy)
        {
            try
            {
                // Default sender address; only an "ach-summary-generated" payload with a non-blank
                // Sender replaces it.
                string sender = Db.Set<REFSetting>().GetSetting<string>(x => x.UpdatesEmail);
                string? replyTo = null;
                // Its Id keys the external-recipient, site, organization and account setting
                // lookups below.
                REFAction action = Db.Set<REFAction>().FirstOrDefault(x => x.InternalRef == actionRef);
                int? achId = null;
                int? indId = null;
                string? overrideRecipientEmail = null;

                // Each known event type pulls only the ids it carries; an unknown type logs and
                // returns before any recipient work, while "ach-summary-report" passes with
                // nothing extracted.
                if (eventType == "ach-updated")
                {
                    UpdateModel<IdModel> model = JsonConvert.DeserializeObject<UpdateModel<IdModel>>(eventJsonData);
                    achId = model.Item.Id;
                }
                else if (eventType == "note-added")
                {
                    CreateModel<IdModel> model = JsonConvert.DeserializeObject<CreateModel<IdModel>>(eventJsonData);
                    // AchId is read from the wrapper, not from Item; a payload without it throws
                    // InvalidOperationException, which the outer catch logs.
                    achId = model.AchId.Value;
                }
                else if (eventType == "note-updated")
                {
                    UpdateModel<IdModel> model = JsonConvert.DeserializeObject<UpdateModel<IdModel>>(eventJsonData);
                    achId = model.AchId.Value;
                }
                else if (eventType == "ach-summary-generated")
                {
                    // Gives an individual instead of an achievement, so recipients are resolved
                    // through the indId branch of GetIndIdsFromWho.
                    CreateModel<AchSummaryGeneratedModel> model = JsonConvert.DeserializeObject<CreateModel<AchSummaryGeneratedModel>>(eventJsonData);
                    indId = model.IndId.Value;
                    overrideRecipientEmail = model.Item.OverrideRecipientEmail;
                    if (!string.IsNullOrWhiteSpace(model.Item.Sender))
                    {
                        sender = model.Item.Sender.Trim();
                    }
                }
                else if (eventType == "users-provisioned")
                {
                    // The result is discarded; malformed JSON still throws here and ends the call
                    // through the outer catch.
                    JsonConvert.DeserializeObject<CreateModel<IdModel>>(eventJsonData);
                }
                else if (eventType == "ach-summary-report")
                {
                }
                else if (eventType == "support-ticket-created")
                {
                    CreateModel<SupportTicketCreatedModel> model = JsonConvert.DeserializeObject<CreateModel<SupportTicketCreatedModel>>(eventJsonData);
                    if (!string.IsNullOrWhiteSpace(model.Item.ReplyTo))
                    {
                        replyTo = model.Item.ReplyTo.Trim();
                    }
                }
                else if (eventType == "password-reset-requested" || eventType == "password-reset-confirmation")
                {
                    // ReplyTo is read from the top-level model here, unlike the support-ticket
                    // case, which reads it from Item.
                    AccountPasswordResetCreatedModel model = JsonConvert.DeserializeObject<AccountPasswordResetCreatedModel>(eventJsonData);
                    int accId = model.Item.AccId;
                    // The account counts only when active and its LiveDate is already in the past;
                    // otherwise it is not added, but the event still goes on to other recipients.
                    if (Db.Set<CORAccount>().FirstOrDefault(x => x.Id == accId && x.Active && x.LiveDate.HasValue && x.LiveDate < DateTime.UtcNow) == null)
                    {
                        Log.Warning($"Account #{accId} is not active or not live. Communication for event '{eventType}' will be terminated.");
                    }
                    else
                    {
                        accs.Add(accId);
                    }
                    if (!string.IsNullOrWhiteSpace(model.ReplyTo))
                    {
                        replyTo = model.ReplyTo.Trim();
                    }
                }
                else
                {
                    Log.Warning("Unhandled eventType: \"" + eventType + "\" in HandleCommunicationAction.");
                    return;
                }

                // For achievement events at least one open primary owner needs an active, live
                // account. Example: owners 5 and 9, only individual 9 has a live account, so the
                // count is 1 and processing goes on; with no live owner the whole communication
                // stops.
                if (achId.HasValue)
                {
                    List<int> ownerIds = Db.Set<CORAchToInd>().Where(x => x.AchId == achId && x.Ind.Status.Open && x.Role.Primary).Select(x => x.IndId).ToList();
                    if (Db.Set<CORAccount>().Where(x => x.Active && x.IndId != null && ownerIds.Contains(x.IndId.Value) && x.LiveDate.HasValue && x.LiveDate < DateTime.UtcNow).Count() == 0)
                    {
                        Log.Warning($"Communication for event '{eventType}' terminated because owner of achievement (Id={achId}) is not live.");
                        return;
                    }
                }

                // The account that triggered the event is left out of the recipients; 0 is used
                // when no account id is given.
                int excludedAccountId = triggeredBy != null && triggeredBy.AccountId.HasValue ? triggeredBy.AccountId.Value : 0;
                // Resolved individuals are appended to the caller's list, which the account query
                // below reads.
                inds.AddRange(GetIndIdsFromWho(whos, achId, indId));

                // An account qualifies through either its individual or an explicit account id,
                // and must also be active, live and not the triggering account.
                List<CORAccount> accounts = Db.Set<CORAccount>().Where(x => (x.IndId.HasValue && inds.Contains(x.IndId.Value) || accs.Contains(x.Id)) && x.Active && x.Id != excludedAccountId && x.LiveDate.HasValue && x.LiveDate < DateTime.UtcNow).ToList();
                // Addresses configured on this rule and action that are not tied to an account.
                List<RULActToExt> externalRecipients = Db.Set<RULActToExt>().Where(x => x.RuleId == ruleId && x.ActionId == action.Id).ToList();

                // Adds addresses from the PerformanceAlertEmail setting; any failure here is only
                // a warning and the event still goes on.
                if (eventType == "users-provisioned" && action.InternalRef == "send-email")
                {
                    try
                    {
                        string alertEmail = Db.Set<REFSetting>().GetSetting<string>(x => x.PerformanceAlertEmail);
                        externalRecipients.AddRange(ReportRecipients.FromAddressList(alertEmail, externalRecipients, ruleId, action.Id));
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "Unable to add the Performance Alert Email recipients to the communication for event '{0}': {1}", eventType, ex.Message);
                    }
                }

                // Only a warning: processing continues, and with no entries nothing is later sent
                // or queued.
                if (accounts.Count == 0 && externalRecipients.Count == 0 && string.IsNullOrWhiteSpace(overrideRecipientEmail))
                {
                    Log.Warning($"Communication for event '{eventType}' (rule #{ruleId}, action '{actionRef}') has no recipients: the recipient accounts must be active, live, and not the account that triggered the event (#{excludedAccountId}), and the rule has no external addresses.");
                }

                // One entry per account plus at most one entry carrying all external recipients
                // together; every entry starts with the rule's action id.
                List<AccountWithSettings> accountsWithSettings = new List<AccountWithSettings>();
                foreach (CORAccount account in accounts)
                {
                    accountsWithSettings.Add(new AccountWithSettings { Account = account, ActionId = action.Id });
                }
                if (externalRecipients?.Count > 0)
                {
                    accountsWithSettings.Add(new AccountWithSettings { ExternalRecipients = externalRecipients, ActionId = action.Id });
                }

                // Turns true once any setting row is applied; it chooses between the settings
                // pipeline and direct dispatch below.
                bool hasSettings = false;
                // The site setting applies to every entry, including the external-recipient entry.
                COMSettingSite siteSetting = Db.Set<COMSettingSite>().Where(x => x.RuleId == ruleId && x.ActionId == action.Id).FirstOrDefault();
                if (siteSetting != null)
                {
                    foreach (AccountWithSettings entry in accountsWithSettings)
                    {
                        entry.Mute = siteSetting.Mute;
                        entry.ScheduleId = siteSetting.ScheduleId;
                        entry.TimeframeId = siteSetting.TimeframeId;
                        entry.ActionId = siteSetting.ActionId;
                        hasSettings = true;
                    }
                }

                // Organization and account levels are consulted only when there is no site setting
                // or it allows customization; the same rule repeats one level down, so the account
                // setting wins over organization, which wins over site.
                if (siteSetting == null || siteSetting.Customizable)
                {
                    foreach (AccountWithSettings accWithSetting in accountsWithSettings)
                    {
                        // The external-recipient entry has no account and keeps only site-level
                        // values.
                        if (accWithSetting.Account != null)
                        {
                            COMSettingOrganization? orgSetting = null;
                            // Without ordering, an individual linked to several organizations gets
                            // whichever link the query returns first.
                            CORIndToOrg indToOrg = Db.Set<CORIndToOrg>().Where(x => x.IndId == accWithSetting.Account.IndId).FirstOrDefault();
                            if (indToOrg != null)
                            {
                                orgSetting = GetOrganizationSettings(ruleId, action.Id, indToOrg.OrgId);
                                if (orgSetting != null)
                                {
                                    accWithSetting.Mute = orgSetting.Mute;
                                    accWithSetting.ScheduleId = orgSetting.ScheduleId;
                                    accWithSetting.TimeframeId = orgSetting.TimeframeId;
                                    accWithSetting.ActionId = orgSetting.ActionId;
                                    hasSettings = true;
                                }
                            }
                            if (orgSetting == null || orgSetting.Customizable)
                            {
                                COMSettingAccount accountSetting = Db.Set<COMSettingAccount>().Where(x => x.RuleId == ruleId && x.ActionId == action.Id && x.AccountId == accWithSetting.Account.Id).FirstOrDefault();
                                if (accountSetting != null)
                                {
                                    accWithSetting.Mute = accountSetting.Mute;
                                    accWithSetting.ScheduleId = accountSetting.ScheduleId;
                                    accWithSetting.TimeframeId = accountSetting.TimeframeId;
                                    accWithSetting.ActionId = accountSetting.ActionId;
                                    hasSettings = true;
                                }
                            }
                        }
                    }
                }

                // Settings pipeline: drop muted entries, then drop timeframe groups outside their
                // window, then send unscheduled entries and queue scheduled ones.
                if (hasSettings)
                {
                    accountsWithSettings = accountsWithSettings.Where(x => !x.Mute).ToList();
                    if (accountsWithSettings?.Count > 0)
                    {
                        List<AccountWithSettings> withTimeframe = accountsWithSettings.Where(x => x.TimeframeId.HasValue).ToList();
                        if (withTimeframe?.Count > 0)
                        {
                            // Grouping loads and evaluates each timeframe row once; entries whose
                            // timeframe row is missing are kept.
                            List<IGrouping<int?, AccountWithSettings>> timeframeGroups = withTimeframe.GroupBy(x => x.TimeframeId).ToList();
                            if (timeframeGroups?.Count > 0)
                            {
                                foreach (IGrouping<int?, AccountWithSettings> timeframeGroup in timeframeGroups)
                                {
                                    int timeframeId = timeframeGroup.Key.Value;
                                    COMTimeframe timeframe = Db.Set<COMTimeframe>().FirstOrDefault(x => x.Id == timeframeId);
                                    if (timeframe != null)
                                    {
                                        DateTime now = DateTime.UtcNow;
                                        // Cron is either one expression or "start;end". Only an
                                        // exact two-part split is used; any other string is parsed
                                        // whole as the start expression.
                                        string startCron = timeframe.Cron;
                                        string endCron = string.Empty;
                                        if (timeframe.Cron.Contains(";"))
                                        {
                                            string[] cronParts = timeframe.Cron.Split(';', StringSplitOptions.None);
                                            if (cronParts != null && cronParts.Count() == 2)
                                            {
                                                startCron = cronParts[0];
                                                endCron = cronParts[1];
                                            }
                                        }
                                        // NCrontab rejects an invalid expression with an
                                        // exception, which ends the whole call through the outer
                                        // catch.
                                        CrontabSchedule startSchedule = CrontabSchedule.Parse(startCron);
                                        CrontabSchedule? endSchedule = null;
                                        if (!string.IsNullOrEmpty(endCron))
                                        {
                                            endSchedule = CrontabSchedule.Parse(endCron);
                                        }
                                        DateTime nextOccurrence = startSchedule.GetNextOccurrence(now);
                                        bool inTimeframe = false;
                                        TimeSpan untilNext = nextOccurrence - now;
                                        // In the window when the next start is within 15 minutes
                                        // (component check, so 15m59s still passes). Example: now
                                        // 08:50, start 09:00, 10 minutes, so in.
                                        if (untilNext.Days == 0 && untilNext.Hours == 0 && untilNext.Minutes <= 15)
                                        {
                                            inTimeframe = true;
                                        }
                                        if (endSchedule != null)
                                        {
                                            // With an end expression, the next end coming before
                                            // the next start means a start has passed without its
                                            // end. Example: start 09:00, end 17:00, now 12:00: end
                                            // today 17:00 is before start tomorrow 09:00, so in;
                                            // at 18:00 the next end (tomorrow 17:00) follows the
                                            // next start, so out.
                                            inTimeframe = inTimeframe || endSchedule.GetNextOccurrence(now) < nextOccurrence;
                                        }
                                        if (!inTimeframe)
                                        {
                                            // Drops every entry of this timeframe group from the
                                            // list used for dispatch.
                                            accountsWithSettings.RemoveAll(x => x.TimeframeId.HasValue && x.TimeframeId == timeframeId);
                                        }
                                    }
                                }
                            }
                        }

                        List<AccountWithSettings> unscheduled = accountsWithSettings.Where(x => !x.ScheduleId.HasValue).ToList();
                        if (unscheduled?.Count > 0)
                        {
                            // A null schedule id makes HandleActionsWithSettings send immediately
                            // instead of queuing.
                            HandleActionsWithSettings(unscheduled, ruleId, overrideRecipientEmail, replyTo, eventJsonData, eventType, sender, triggeredBy, null);
                        }

                        List<AccountWithSettings> scheduled = accountsWithSettings.Where(x => x.ScheduleId.HasValue).ToList();
                        if (scheduled?.Count > 0)
                        {
                            // Each schedule is queued separately, so one event is saved per
                            // schedule and action group.
                            List<IGrouping<int?, AccountWithSettings>> scheduleGroups = scheduled.GroupBy(x => x.ScheduleId).ToList();
                            if (scheduleGroups?.Count > 0)
                            {
                                foreach (IGrouping<int?, AccountWithSettings> scheduleGroup in scheduleGroups)
                                {
                                    int scheduleId = scheduleGroup.Key.Value;
                                    List<AccountWithSettings> groupEntries = scheduleGroup.ToList();
                                    HandleActionsWithSettings(groupEntries, ruleId, overrideRecipientEmail, replyTo, eventJsonData, eventType, sender, triggeredBy, scheduleId);
                                }
                            }
                        }
                    }
                }
                else if (!jobId.HasValue)
                {
                    // Reached only when no setting row applied at all; the accounts are sent
                    // directly, but only when no jobId is given, otherwise nothing is sent on this
                    // path.
                    ActionHandlers.Get(actionRef)?.HandleAction(accounts, externalRecipients, ruleId, action, overrideRecipientEmail, replyTo, eventJsonData, eventType, sender, triggeredBy);
                }
            }
            catch (Exception ex)
            {
                // Work already saved, such as queued schedule events, stays in place after a later
                // exception.
                Log.Error(ex, "Error handling communication actions.");
            }
        }

        /// <summary>
        /// Looks in _cachedOrganizationSettings first and falls back to the database; returns null
        /// when neither holds a row for this rule, action and organization.
        /// </summary>
        private COMSettingOrganization? GetOrganizationSettings(int ruleId, int actionId, int orgId)
        {
            COMSettingOrganization? setting = null;
            if (_cachedOrganizationSettings.Count > 0)
            {
                setting = _cachedOrganizationSettings.FirstOrDefault(x => x.RuleId == ruleId && x.ActionId == actionId && x.OrgId == orgId);
            }

            if (setting == null)
            {
                setting = Db.Set<COMSettingOrganization>().FirstOrDefault(x => x.RuleId == ruleId && x.ActionId == actionId && x.OrgId == orgId);
            }
            return setting;
        }

        /// <summary>
        /// Entries are grouped by ActionId; in each group the entry without an account supplies the
        /// external recipients and the rest supply accounts. A group with neither is skipped. With
        /// no scheduleId the group is sent now; otherwise it is saved as an event for the schedule,
        /// and a missing schedule or an inactive event type quietly sends and saves nothing.
        /// </summary>
        private void HandleActionsWithSettings(List<AccountWithSettings> accountsWithSettings, 
            int ruleId, string? overrideRecipientEmail, string? replyTo, 
            string? eventJsonData, 
            string eventTypeRef, string sender, TriggeredByModel? triggeredBy,
            int? scheduleId)
        {
            List<IGrouping<int, AccountWithSettings>> groupedEntries = accountsWithSettings.GroupBy(x => x.ActionId).ToList();
            if (groupedEntries?.Count > 0)
            {
                foreach (IGrouping<int, AccountWithSettings> grouping in groupedEntries)
                {
                    List<RULActToExt> exts = new List<RULActToExt>();
                    // Account entries fail the Account == null test first, so their
                    // ExternalRecipients is never read.
                    AccountWithSettings? extAcc = grouping.Where(x => x.Account == null && x.ExternalRecipients.Any()).FirstOrDefault();
                    if (extAcc != null)
                    {
                        exts = extAcc.ExternalRecipients;
                    }
                    List<CORAccount> accounts = grouping.Where(x => x.Account != null).Select(x => x.Account).ToList();

                    if (accounts?.Count > 0 || exts.Count > 0)
                    {
                        int actId = grouping.Key;
                        REFAction action = Db.Set<REFAction>().FirstOrDefault(x => x.Id == actId);

                        if (!scheduleId.HasValue)   //base
                        {
                            var actionHandler = ActionHandlers.Get(action.InternalRef);
                            actionHandler?.HandleAction(accounts, exts, ruleId, action, overrideRecipientEmail, replyTo, eventJsonData, eventTypeRef, sender, triggeredBy);
                        }
                        else
                        {
                            COMSchedule schedule = Db.Set<COMSchedule>().FirstOrDefault(x => x.Id == scheduleId);
                            if (schedule != null)
                            {
                                List<int> extIds = exts.Select(x => x.Id).ToList();
                                List<int> accountIds = accounts.Select(x => x.Id).ToList();
                                // Only ids are stored, with the action reference and the original
                                // event JSON, so the recipients are identified again when the
                                // scheduled event is handled.
                                var jsonData = new CommunicationEventData
                                {
                                    AccountIds = accountIds,
                                    ActionInternalRef = action.InternalRef,
                                    OriginalEventJsonData = eventJsonData,
                                    RuleId = ruleId,
                                    ExternalRecipientsIds = extIds
                                };
                                string jsonStr = JsonConvert.SerializeObject(jsonData);
                                // The event type must exist and be active under the incoming
                                // event's reference; otherwise this group is dropped.
                                REFEventType eventType = Db.Set<REFEventType>().FirstOrDefault(x => x.InternalRef == eventTypeRef && x.Active);
                                if (eventType != null)
                                {
                                    SYSEvent sysEvent = new SYSEvent
                                    {
                                        EventTypeId = eventType.Id,
                                        EventData = jsonStr,
                                        TriggeredAt = DateTime.UtcNow,
                                        TriggeredBy = 0, //0: system
                                        ProxyId = null
                                    };
                                    Db.Set<SYSEvent>().Add(sysEvent);
                                    // The link points to the new event through its navigation
                                    // property, so Entity Framework inserts both rows and sets the
                                    // key in the one SaveChanges call.
                                    Db.Set<COMScheduleToEvent>().Add(new COMScheduleToEvent
                                    {
                                        ScheduleId = schedule.Id,
                                        Event = sysEvent,
                                        Handled = false
                                    });
                                    // Saved once per action group, so groups already queued stay
                                    // stored if a later group fails.
                                    Db.SaveChanges();
                                }

                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Turns "who" keywords into individual ids relative to the achievement's open primary
        /// owners and/or the given individual. Unknown keywords are ignored, both branches run when
        /// both ids are present, and duplicates are removed. Example: who ["owner",
        /// "direct-manager"], owner 5 whose parent is 12, gives [5, 12].
        /// </summary>
        private ICollection<int> GetIndIdsFromWho(ICollection<string> who, int? achId, int? indId)
        {
            List<int> indList = new List<int>();
            if (achId != null)
            {
                // Same owner filter as the liveness check in HandleAction: open status and a
                // primary role.
                List<int> ownerIndIds = Db.Set<CORAchToInd>().Where(x => x.AchId == achId && x.Ind.Status.Open && x.Role.Primary).Select(x => x.IndId).ToList();
                foreach (string person in who)
                {
                    if (person == "direct-manager")
                    {
                        // get parent ind id
                        indList.AddRange(Db.Set<CORIndToInd>().Where(x => ownerIndIds.Contains(x.ChildId) && x.Child.Status.Open && x.Parent.Status.Open).Select(x => x.ParentId).ToList());
                    }
                    else if (person == "any-manager")
                    {
                        // Managers come from security links whose role mask equals Manager, with
                        // the owner on the Ind2 side; no status filter applies here.
                        indList.AddRange(Db.Set<CORIndToIndSecurityOld>().Where(x => ownerIndIds.Contains(x.Ind2Id) && x.Role1.Mask == Role.Manager).Select(x => x.Ind1Id).Distinct().ToList());
                    }
                    else if (person == "owner")
                    {
                        indList.AddRange(ownerIndIds);
                    }
                    else if (person == "owner-above")
                    {
                        // Owners of the achievements this one is linked under as a child.
                        List<int> linkedAchIds = Db.Set<CORAchToAch>().Where(x => x.ChildId == achId).Select(x => x.ParentId).ToList();
                        if (linkedAchIds.Count > 0)
                        {
                            List<int> ownerPiIds = Db.Set<CORAchToInd>().Where(x => linkedAchIds.Contains(x.AchId) && x.Ind.Status.Open && x.Role.Primary).Select(x => x.IndId).ToList();
                            indList.AddRange(ownerPiIds);
                        }

                    }
                    else if (person == "owner-below")
                    {
                        // Owners of the achievements linked below this one.
                        List<int> linkedAchIds = Db.Set<CORAchToAch>().Where(x => x.ParentId == achId).Select(x => x.ChildId).ToList();
                        if (linkedAchIds.Count > 0)
                        {
                            List<int> ownerPiIds = Db.Set<CORAchToInd>().Where(x => linkedAchIds.Contains(x.AchId) && x.Ind.Status.Open && x.Role.Primary).Select(x => x.IndId).ToList();
                            indList.AddRange(ownerPiIds);
                        }
                    }

                }
            }
            // Owner keywords have no meaning here; "individual" adds the individual itself, and
            // unmatched keywords add nothing.
            if (indId != null)
            {
                foreach (string person in who)
                {
                    if (person == "direct-manager")
                    {
                        indList.AddRange(Db.Set<CORIndToInd>().Where(x => x.ChildId == indId && x.Child.Status.Open && x.Parent.Status.Open).Select(x => x.ParentId).ToList());
                    }
                    else if (person == "any-manager")
                    {
                        indList.AddRange(Db.Set<CORIndToIndSecurityOld>().Where(x => x.Ind2Id == indId && x.Role1.Mask == Role.Manager).Select(x => x.Ind1Id).Distinct().ToList());
                    }
                    else if (person == "individual")
                    {
                        indList.Add((int)indId); //should never be null at this point
                    }
                }
            }

            return indList.Distinct().ToList();
        }
    }
}
