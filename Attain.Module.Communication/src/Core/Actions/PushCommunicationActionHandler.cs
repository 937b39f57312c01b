/*
 * Sends a rule's push notification to every registered device of each recipient account. It then
 * records one completed-action row for each account that reached at least one device. The whole
 * send is skipped when an override email is given, or when the same rule has an active
 * generate-alert action. Otherwise the title and message are built from the push template for the
 * event type. Any error is logged rather than thrown.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Module.Communication.Configuration;
using Attain.Module.Communication.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Attain.Module.Communication.Core.Actions
{
    [CommunicationActionExport("push-notification")]
    public class PushCommunicationActionHandler : PushBadgeCommunicationActionHandlerBase, ICommunicationActionHandler
    {
                public PushCommunicationActionHandler(CommunicationCoreDependencies coreDependencies, Lazy<CommunicationDbContext> lazyDb, E2MConverter e2M) : base(coreDependencies, lazyDb, e2M)
        {
        }


        public void HandleAction(List<CORAccount> accountRecipients, List<RULActToExt> externalRecipients, int ruleId, REFAction action, 
        string overrideRecipientEmail, string replyTo, string eventJsonData, string eventType, string sender, TriggeredByModel triggeredBy)
        {
                        try
            {
                                // A non-blank override email suppresses push entirely, and the
                                // method returns before any template, device lookup or record
                                // work.
                                if (!string.IsNullOrWhiteSpace(overrideRecipientEmail))
                {
                    Log.Info("RuleService: " + action.InternalRef + " supressed with overridded email.");
                    return;
                }

                // Push is skipped when this rule is also linked to a generate-alert action and the
                // rule is active.
                if (Db.Set<SYSRulToAct>().Where(r => r.RuleId == ruleId && r.Action.InternalRef == "generate-alert" && r.Rule.Active).Count() > 0)
                {
                    return;
                }
                string data = GetActionDataForPushOrAlert(eventJsonData, eventType, triggeredBy);

                                // The template's Key becomes the push title and its Value the
                                // message body. The same Value is stored later as the completed
                                // action's Output.
                                var template = Utility.Templates.GetOutput(data, Utility.Templates.GetPushTemplateRef(eventType));                                                string title = template.Key;
                string message = template.Value;
                                foreach (CORAccount acc in accountRecipients)
                {
                    
                    bool hadSuccess = false;
                    // Device is included because its token and type are read for each send below.
                    List<CORAccountToDevice> devices = Db.Set<CORAccountToDevice>().Include(x => x.Device).Where(x => x.AccountId == acc.Id).ToList();


                    List<string> recipients = new List<string>();
                    foreach (CORAccountToDevice device in devices)
                    {
                        // Any status other than Error counts as delivered, so one working device
                        // marks the account successful. For example, with 3 devices of which 2
                        // fail, one row is saved listing only the single good token.
                        if (Utility.Communication.PushNotification(action.InternalRef, acc.Id, device.Device.Token, title, message, device.Device.Type, acc.UniqueId) != Attain.Core.EventStatus.Error)
                        {
                            hadSuccess = true;
                            recipients.Add(device.Device.Token);
                        }
                    }

                                        if (hadSuccess)
                    {
                                                                        Db.Set<SYSCompletedAction>().Add(new SYSCompletedAction
                        {
                            AccId = acc.Id,
                            Recipient = string.Join(",", recipients),
                            ActionId = action.Id,
                            ActData = data,
                            RuleId = ruleId,
                            CompletedAt = DateTime.UtcNow,
                            Output = template.Value
                        });
                        // Changes are saved once per successful account, so rows for earlier
                        // accounts persist even if a later account throws. The catch then ends
                        // processing of the remaining accounts.
                        Db.SaveChanges();
                    }
                    else
                    {                                                Log.Warning($"RuleService: action {action.InternalRef} (Id {action.Id}) finished unsuccessfully. ActionData: {data}.");
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so callers do not see the failure.
                Log.Error(e, "Error handling push communication.");
            }
        }
    }
}
