/*
 * Holds one snapshot of a chat subscription's columns, and SetRecordId writes the given key into
 * Id. TeamsChatId is nullable here, although the subscription itself requires it.
 */
using System;
using Attain.Storage.Contract;


namespace Attain.Module.Messaging.Storage.Entities
{
    public class MSGTeamsChatSubscriptionHistory : SharedHistory<int>
    {
        public int Id { get; set; }

        public int? TeamsChatId { get; set; }

        public string SubscriptionId { get; set; } = string.Empty;

        public string ClientState { get; set; } = string.Empty;

        public string Data { get; set; } = string.Empty;

        public DateTime ExpireDate { get; set; }

        public bool Expired { get; set; }

        public override void SetRecordId(int id) { Id = id; }

    }
}
