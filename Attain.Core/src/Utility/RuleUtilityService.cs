/*
 * Turns stored events into rule runs and then carries out those rules' actions. CheckEvent loads
 * the event and picks its payload by event type: it casts the data passed in, or parses the stored
 * EventData. It then calls EvaluateRule, sometimes with a condition check and an achievement id.
 * EvaluateRule keeps active rules for the event's type that pass the condition and
 * CheckWhoTriggeredAction, saves a SYSEventToRule row for each, and runs Immediate ones through
 * Jobs at once. The HandleActions methods pick unhandled rows by job, rule or row id, pass each
 * active action to a handler chosen by category, and mark the row handled.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Configuration;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace Attain.Core.Utility
{
    [ServiceExport(typeof(IRuleUtilityService), typeof(IUtilityService))]
    public class RuleUtilityService : UtilityService, IRuleUtilityService, IServiceWithCache
    {
        /// <summary>
        /// The handler factory is only created the first time ActionHandlers is read, which happens
        /// inside HandleActions.
        /// </summary>
        readonly Lazy<RulesEngineActionHandlerFactory> _lazyActionHandlerFactory;
        private RulesEngineActionHandlerFactory ActionHandlers => _lazyActionHandlerFactory.Value;

        [ImportingConstructor]
        public RuleUtilityService(CoreDependencies coreDependencies, Lazy<RulesEngineActionHandlerFactory> lazyActionHandlerFactory) : base(coreDependencies)
        {
            _lazyActionHandlerFactory = lazyActionHandlerFactory;
        }

        [LogBefore("check event id '#{eventId}' and execute proper job.")]
        public async Task CheckEventAsync(int? eventId, object data = null)
        {
            // Task.Run moves the synchronous CheckEvent onto a thread-pool thread; its exceptions
            // surface at this await.
            await Task.Run(() => CheckEvent(eventId, data));
        }

        [LogBefore("handle actions related to job id '#{jobId}'.")]
        public async Task HandleActionsByJobAsync(int jobId)
        {
            await Task.Run(() => HandleActionsByJob(jobId));
        }

        [LogBefore("handle actions related to rule id '#{ruleId}'.")]
        public async Task HandleActionsByRuleAsync(int ruleId)
        {
            await Task.Run(() => HandleActionsByRule(ruleId));
        }

        [LogBefore("handle actions related to rule event id '#{ruleEventId}'.")]
        public async Task HandleActionsByRuleEventAsync(int ruleEventId)
        {
            await Task.Run(() => HandleActionsByRuleEvent(ruleEventId));
        }

        [LogBefore("check event id '#{eventId}' and execute proper job.")]
        public void CheckEvent(int? eventId, object data = null)
        {
            // An id that matches no event ends the call here, with no rules evaluated.
            var ev = Db.Set<SYSEvent>().Include(x => x.EventType).FirstOrDefault(x => x.Id == eventId);
            if(ev == null) { return; }

            // The type's InternalRef picks the payload shape. Types not named in this chain fall
            // through without evaluating any rule.
            if(ev.EventType?.InternalRef == "ach-updated")
            {
                // Passed-in data must be exactly this model type or the cast throws; without data,
                // the payload stored on the event is parsed instead.
                var eventData = (data != null ? (UpdateModel<IdModel>)data : JsonConvert.DeserializeObject<UpdateModel<IdModel>>(ev.EventData));
                CheckAchUpdate(ev, eventData);
            }

            else if (ev.EventType?.InternalRef == "note-added")
            {
                // The note events carry an AchId, which becomes the achievement that owner and
                // manager checks look at.
                var eventData = (data != null ? (CreateModel<IdModel>)data : JsonConvert.DeserializeObject<CreateModel<IdModel>>(ev.EventData));
                CheckNoteAdded(ev, eventData);
            }

            else if (ev.EventType?.InternalRef == "note-updated")
            {
                var eventData = (data != null ? (UpdateModel<IdModel>)data : JsonConvert.DeserializeObject<UpdateModel<IdModel>>(ev.EventData));
                CheckNoteUpdated(ev, eventData);
            }

            else if (ev.EventType?.InternalRef == "ach-summary-generated")
            {
                var eventData = (data != null ? (CreateModel<AchSummaryGeneratedModel>)data : JsonConvert.DeserializeObject<CreateModel<AchSummaryGeneratedModel>>(ev.EventData));
                CheckAchSummaryGenerated(ev, eventData);
            }

            else if (ev.EventType?.InternalRef == "users-provisioned")
            {
                var eventData = (data != null ? (CreateModel<IdModel>)data : JsonConvert.DeserializeObject<CreateModel<IdModel>>(ev.EventData));
                CheckUsersProvisioned(ev, eventData);
            }

            else if (ev.EventType?.InternalRef == "support-ticket-created")
            {
                var eventData = (data != null ? (CreateModel<IdModel>)data : JsonConvert.DeserializeObject<CreateModel<IdModel>>(ev.EventData));
                CheckSupportTicketCreated(ev, eventData);
            }

            else if (ev.EventType?.InternalRef == "password-reset-requested" || ev.EventType?.InternalRef == "password-reset-confirmation")
            {
                // These event types need no payload, so every active rule of the type is filtered
                // only by who triggered it, with achId 0.
                EvaluateRule(ev);
            }

            else if (ev.EventType?.InternalRef == "ach-summary-report")
            {
                EvaluateRule(ev);
            }

            else if (ev.EventType?.InternalRef == "integrated-systems-synchronized")
            {
                // The payload's Item.System is compared with the rule's System condition in
                // CheckIntegratedSystemsSynchronized.
                var eventData = (data != null ? (UpdateModel<HubObjectItemModel>)data : JsonConvert.DeserializeObject<UpdateModel<HubObjectItemModel>>(ev.EventData));
                CheckIntegratedSystemsSynchronized(ev, eventData);
            }
        }

        private void CheckSupportTicketCreated(SYSEvent ev, CreateModel<IdModel> data)
        {
            EvaluateRule(ev);
        }

        private void CheckIntegratedSystemsSynchronized(SYSEvent ev, UpdateModel<HubObjectItemModel> data)
        {
            EvaluateRule(ev, (rule) =>
            {
                // A rule passes only if its EventCondition holds a System entry equal to this
                // value; for example, a value of A matches data.Item.System A and nothing else. A
                // rule with no EventCondition fails the check.
                return ConditionsMatch(rule, "System", data.Item.System);
            });
        }

        private void CheckUsersProvisioned(SYSEvent ev, CreateModel<IdModel> data)
        {
            EvaluateRule(ev);
        }

        private void CheckAchSummaryGenerated(SYSEvent ev, CreateModel<AchSummaryGeneratedModel> data)
        {
            EvaluateRule(ev);
        }

        private void CheckNoteAdded(SYSEvent ev, CreateModel<IdModel> data)
        {
            // A missing AchId becomes 0, so the achievement-based trigger checks look for links to
            // achievement 0.
            EvaluateRule(ev, null, data.AchId.GetValueOrDefault());
        }

        private void CheckNoteUpdated(SYSEvent ev, UpdateModel<IdModel> data)
        {
            EvaluateRule(ev, null, data.AchId.GetValueOrDefault());
        }

        private void CheckAchUpdate(SYSEvent ev, UpdateModel<IdModel> data)
        {
            EvaluateRule(ev, (rule) =>
            {
                // The updated achievement's id goes to EvaluateRule so trigger checks can use its
                // owners and managers.
                return CheckAchUpdateConditions(rule, data);
            }, data.Item.Id);
        }

        private bool CheckAchUpdateConditions(SYSRule rule, UpdateModel<IdModel> data)
        {
            // if we don't match the conditions for the rule, return false;
            return ConditionsMatch(rule, "Status", (key) =>
            {
                // Each Status condition on the rule is tested by AchUpdateConditions; one passing
                // entry is enough for the rule to fire.
                return AchUpdateConditions(rule, data, key);
            });
        }

        private bool AchUpdateConditions(SYSRule rule, UpdateModel<IdModel> data, string value)
        {
            // the value is a comma separated list of statuses, because multiple can apply to a rule

            var statusChanged = data.Changes.FirstOrDefault(x => x.FieldName == "StatusId");
            // An update that does not change StatusId never fires a status rule, whatever its
            // condition says.
            if(statusChanged == null) { return false; }

            // An empty condition value fires on any status change.
            if (string.IsNullOrEmpty(value)) { return true; }

            // For a value of open,closed, a change whose NewValueRef is closed passes. Parts are
            // not trimmed, so the part " closed" would not match closed.
            return value.Split(',').Contains(statusChanged.NewValueRef);

        }

        [LogBefore("handle actions related to job id '#{jobId}'.")]
        public void HandleActionsByJob(int jobId)
        {
            // get all actions associated to this job at hand
            SYSJob job = Db.Set<SYSJob>().FirstOrDefault(x => x.Id == jobId && x.Active == true);
            // A missing or inactive job handles nothing.
            if (job != null)
            {
                // The rows are read into a list first because each HandleActions call saves
                // changes while this loop is still running.
                foreach (SYSEventToRule req in Db.Set<SYSEventToRule>().Include(x => x.Rule).Where(x => x.Handled == false && x.Rule.JobId == job.Id).ToList())
                {
                    HandleActions(req.Id);
                }
            }
        }

        [LogBefore("handle actions related to rule id '#{ruleId}'.")]
        public void HandleActionsByRule(int ruleId)
        {
            // get all actions associated to this job used
            foreach (SYSEventToRule req in Db.Set<SYSEventToRule>().Include(x => x.Rule).Where(x => x.Handled == false && x.Rule.Id == ruleId && x.Rule.Active == true).ToList())
            {
                // Each unhandled row of the rule is processed and saved on its own, so one that
                // fails leaves the earlier ones marked handled.
                HandleActions(req.Id);
            }
        }

        [LogBefore("handle actions related to rules '#{ruleIds}'.")]
        public void HandleActionsByRules(int[] ruleIds)
        {
            // Rule ids are handled one after another in array order.
            foreach (var ruleId in ruleIds)
            {
                HandleActionsByRule(ruleId);
            }
        }

        [LogBefore("handle actions related to rule event id '#{ruleEventId}'.")]
        public void HandleActionsByRuleEvent(int ruleEventId)
        {
            // A row that is already handled, or whose rule is inactive, matches nothing and is
            // skipped.
            foreach (SYSEventToRule req in Db.Set<SYSEventToRule>().Include(x => x.Rule).Where(x => x.Id == ruleEventId && x.Handled == false && x.Rule.Active == true).ToList())
            {
                HandleActions(req.Id);
            }
        }

        private void EvaluateRule(SYSEvent ev, Func<SYSRule, bool> conditionCheck = null, int achId = 0)
        {
            // The event's account and proxy person are what CheckWhoTriggeredAction tests against
            // each rule.
            var triggeredBy = new TriggeredByModel()
            {
                AccountId = ev.TriggeredBy,
                ProxyIndId = ev.ProxyId
            };

            var rules = Db.Set<SYSRule>().ToList(x => x.EventTypeId == ev.EventTypeId && x.Active == true);
            if(rules.Count == 0) 
            { 
                // A warning is logged and nothing is recorded when the event type has no active
                // rules.
                Log.Warning($"No active rules found for event type #{ev.EventTypeId} '{ev.EventType?.InternalRef ?? "-no-ref-"}' in RuleUtilityService.EvaluateRule.");
                return; 
            }

            foreach (var rule in rules)
            {
                // Without a condition check, every active rule of the type goes straight to the
                // trigger check.
                if (conditionCheck != null)
                {
                    // the check function returned false, bail
                    if(conditionCheck(rule) == false) { continue; }
                }

                // check if whoever trigger the rule should cause the rule to be triggered.
                if (!CheckWhoTriggeredAction(rule.Id, triggeredBy, achId)) { continue; }

                // Each rule that passes gets its own row, saved at once. A row exists with its Id
                // before Jobs.RunRuleEventAction is given that Id.
                var entityEntry = Db.Set<SYSEventToRule>().Add(new SYSEventToRule() { RuleId = rule.Id, EventId = ev.Id });
                Db.SaveChanges();

                // Rows for rules that are not Immediate stay unhandled until a job, rule or row
                // handling call picks them up.
                if (rule.Immediate)
                {
                    Jobs.RunRuleEventAction(entityEntry.Entity.Id);
                }
            }
        }

        private bool ConditionsMatch(SYSRule rule, string key, string value)
        {
            return ConditionsMatch(rule, key, (v) =>
            {
                return v == value;
            });
        }

        private bool ConditionsMatch(SYSRule rule, string key, Func<string, bool> predicate)
        {
            // An empty EventCondition means no match. The argument checks below therefore only run
            // for rules that have conditions.
            if (string.IsNullOrEmpty(rule.EventCondition)) { return false; }
            ArgumentException.ThrowIfNullOrEmpty(key, nameof(key));
            ArgumentNullException.ThrowIfNull(predicate, nameof(predicate));

            // EventCondition is parsed as a JSON list of Key and Value pairs. The result is true
            // if any pair has the key and passes the predicate; a JSON null list throws the
            // ArgumentException here.
            return JsonConvert.DeserializeObject<List<KeyValuePair<string,string>>>(rule.EventCondition)?.Any(c => c.Key == key && predicate(c.Value)) ??
                throw new ArgumentException("No conditions found in rule.EventCondition or deserialization failed.");
        }

        private bool CheckWhoTriggeredAction(int ruleId, TriggeredByModel triggeredBy, int? achId = null)
        {
            var result = false;

            // The proxy person wins over the account's person. With neither, or with an unknown
            // account or one with no IndId, the id stays 0.
            int indId = 0;
            if (triggeredBy.ProxyIndId != null)
            {
                indId = triggeredBy.ProxyIndId.Value;
            }
            else if (triggeredBy.AccountId != null)
            {
                var acct = Db.Set<CORAccount>().FirstOrDefault(x => x.Id == triggeredBy.AccountId.Value);
                if(acct != null)
                {
                    indId = acct.IndId.GetValueOrDefault();
                }
                else
                {
                    Log.Error($"No account found by Id {triggeredBy.AccountId.Value} in RuleService.CheckWhoTriggeredAction.");
                }
            }

            // A person linked directly to the rule fires it without looking at the who rows.
            if (Db.Set<RULEvtToInd>().Count(x => x.RuleId == ruleId && x.IndId == indId) > 0)
            {
                result = true;
            }

            else
            {
                // grab all towhos and loop through
                foreach (var req in Db.Set<RULEvtToWho>().Include(x => x.Who).Where(x => x.RuleId == ruleId).ToList())
                {
                    if (req.Who?.InternalRef == "anybody")
                    {
                        result = true;
                    }
                    else if (req.Who?.InternalRef == "any-manager")
                    {
                        // The achievement's people are those in a primary role whose status is
                        // open.
                        var linkedIndIds = Db.Set<CORAchToInd>()
                            .Include(x => x.Ind)
                            .Include(x => x.Ind.Status)
                            .Include(x => x.Role)
                            .Where(x => x.AchId == achId && x.Ind.Status.Open && x.Role.Primary == true)
                            .Select(x => x.IndId).ToList();

                        // get all of the individual ids that act as managers of all of our assigned
                        // also only the open individuals with the current status
                        var managerIndIds = Db.Set<CORIndToIndInheritance>()
                            .Where(x => linkedIndIds.Contains(x.Ind2Id) && x.Direction == Direction.Below)
                            .Select(x => x.Ind1Id).ToList().Distinct();

                        if (managerIndIds.ToList().Contains(indId))
                        {
                            result = true;
                        }
                    }
                    else if (req.Who?.InternalRef == "owner")
                    {
                        // get the list of inds involved with this ach
                        var linkedIndIds = Db.Set<CORAchToInd>()
                            .Include(x => x.Ind)
                            .Include(x => x.Ind.Status)
                            .Include(x => x.Role)
                            .Where(x => x.AchId == achId && x.Ind.Status.Open && x.Role.Primary == true)
                            .Select(x => x.IndId).ToList();

                        // see if the proxy ind Id is involved in the ach
                        if (linkedIndIds.Contains(indId))
                        {
                            // The triggering person must be one of the achievement's own open
                            // primary people.
                            result = true;
                        }
                    }
                    else if (req.Who?.InternalRef == "owner-above")
                    {
                        // get the parent ach ids first
                        var linkedAchIds = Db.Set<CORAchToAch>()
                            .Where(x => x.ChildId == achId)
                            .Select(x => x.ParentId).ToList();

                        // if we have any parents, then we need to evaluate ownership on the parent
                        if (linkedAchIds.Count > 0)
                        {
                            // get the list of inds involved with these achs
                            var linkedIndIds = Db.Set<CORAchToInd>()
                                .Include(x => x.Ind)
                                .Include(x => x.Ind.Status)
                                .Include(x => x.Role)
                                .Where(x => linkedAchIds.Contains(x.AchId) && x.Ind.Status.Open && x.Role.Primary == true)
                                .Select(x => x.IndId).ToList();

                            // see if the proxy ind Id is involved in the ach
                            if (linkedIndIds.Contains(indId))
                            {
                                result = true;
                            }
                        }

                    }
                    else if (req.Who?.InternalRef == "owner-below")
                    {
                        // get the child ach ids first
                        var linkedAchIds = Db.Set<CORAchToAch>()
                            .Where(x => x.ParentId == achId)
                            .Select(x => x.ChildId).ToList();

                        // if we have any children, then we need to evaluate ownership on the child
                        if (linkedAchIds.Count > 0)
                        {
                            // get the list of inds involved with these achs
                            var linkedIndIds = Db.Set<CORAchToInd>()
                                .Include(x => x.Ind)
                                .Include(x => x.Ind.Status)
                                .Where(x => linkedAchIds.Contains(x.AchId) && x.Ind.Status.Open && x.Role.Primary == true)
                                .Select(x => x.IndId).ToList();

                            // see if the proxy ind Id is involved in the ach
                            if (linkedIndIds.Contains(indId))
                            {
                                result = true;
                            }
                        }
                    }
                }
            }

            return result;
        }

        public void HandleActions()
        {
            // Unlike the job and rule variants, this handles every unhandled row, with no check on
            // whether the rule or job is active.
            foreach (var re in Db.Set<SYSEventToRule>().Where(x => x.Handled == false).ToList())
            {
                HandleActions(re.Id);
            }
        }

        /// <summary>
        /// Provide the RulEventItem Id of which rule was caught the event we want to handle
        /// </summary>
        /// <param name="eventToRuleId"></param>
        public void HandleActions(int eventToRuleId)
        {
            // The rule, the event and its type are loaded together because the handler needs the
            // event data, its type ref and the rule's JobId.
            var re = Db.Set<SYSEventToRule>().Include(x => x.Rule).Include(x => x.Event).ThenInclude(e => e.EventType).FirstOrDefault(x => x.Id == eventToRuleId);
            if(re == null)
            {
                // An unknown row id changes nothing.
                return;
            }
            
            var ruleActions = Db.Set<SYSRulToAct>().Include(x => x.Action).Where(x => x.RuleId == re.RuleId).ToList();

            string eventData = re.Event.EventData;
            string eventType = re.Event.EventType?.InternalRef;
            TriggeredByModel triggeredBy = new TriggeredByModel()
            {
                AccountId = re?.Event?.TriggeredBy,
                ProxyIndId = re?.Event?.ProxyId
            };
            // Inactive actions are skipped, but the row is still marked handled at the end.
            foreach (SYSRulToAct ra in ruleActions.Where(x => x.Action != null && x.Action.Active))
            {
                if(ra != null && ra.Action != null)
                {
                        // The handler is chosen by the action's Category; with no handler for that
                        // category, the action is skipped.
                        var handler = ActionHandlers.Get(ra.Action.Category);

                        if (handler != null)
                        {
                            // Recipient accounts, people and who refs are read by rule id, so
                            // every action of one rule gets the same recipients.
                            var accountIds = Db.Set<RULActToAcc>().Where(x => x.RuleId == ra.RuleId).Select(x => x.AccId).ToList();
                            var individualIds = Db.Set<RULActToInd>().Where(x => x.RuleId == ra.RuleId).Select(x => x.IndId).ToList();
                            var toWhos = Db.Set<RULActToWho>().Include(x => x.Who).Where(x => x.RuleId == ra.RuleId).Select(x => x.Who.InternalRef).ToList();

                            // Each handler gets the raw event data string and its type ref, the
                            // action's InternalRef, the rule's JobId and who triggered the event.
                            handler.HandleAction(re?.Rule?.JobId, toWhos, individualIds, accountIds, eventType, eventData, ra?.Action?.InternalRef, re.RuleId, triggeredBy);
                        }
                }
            }

            // notify that the event was handled
            re.Handled = true;
            // The row is marked handled even when no action ran, so later calls do not pick it up
            // again. A handler that throws leaves the row unhandled.
            re.HandledAt = DateTime.UtcNow;
            Db.SaveChanges();
        }
    }
}
