/*
 * Stores a subscription tied to one chat, holding its identifier, client state, raw data and
 * expiry. OnCreateHistory copies these values into a history row.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;


namespace Attain.Module.Messaging.Storage.Entities
{
    public class MSGTeamsChatSubscription : SharedVersionableWithHistory<MSGTeamsChatSubscriptionHistory, int>
    {

        public int Id { get; set; }

        [ForeignKey("TeamsChat")]
        public int TeamsChatId { get; set; }

        public virtual MSGTeamsChat? TeamsChat { get; set; }

        public string SubscriptionId { get; set; } = string.Empty;

        public string ClientState { get; set; } = string.Empty;

        public string Data { get; set; } = string.Empty;

        public DateTime ExpireDate { get; set; }

        /// <summary>
        /// The Expired flag is stored apart from ExpireDate. Nothing in this entity sets the flag
        /// when the date passes.
        /// </summary>
        public bool Expired { get; set; }

        public override int GetRecordId() { return Id; }

        protected override void OnCreateHistory(MSGTeamsChatSubscriptionHistory history)
        {
            history.Id = Id;
            // The required int widens into the history's nullable int, so no value is lost.
            history.TeamsChatId = TeamsChatId;
            history.SubscriptionId = SubscriptionId;
            history.ClientState = ClientState;
            history.Data = Data;
            history.ExpireDate = ExpireDate;
            history.Expired = Expired;
        }

    }
}
