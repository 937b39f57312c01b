/*
 * Contract for communication action handlers: a single call that delivers one rule's action to
 * account and external recipients, given event data, reply and sender details, and who triggered
 * it.
 */
using Attain.Contract.Models;
using Attain.Storage.Entities;
using System.Collections.Generic;

namespace Attain.Module.Communication.Configuration
{
    public interface ICommunicationActionHandler
    {
        void HandleAction(List<CORAccount> accountRecipients, List<RULActToExt> externalRecipients, int ruleId, REFAction action, string overrideRecipientEmail, string replyTo, string eventJsonData, string eventType, string sender, TriggeredByModel triggeredBy);
    }
}
