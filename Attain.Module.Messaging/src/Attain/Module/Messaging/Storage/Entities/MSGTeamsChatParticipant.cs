/*
 * Stores one participant of a chat, linking it to that chat and optionally to a local account,
 * with versioned history. OnCreateHistory fills a history row by copying the nine scalar
 * properties. The navigation references and the Messages collection are left out of that copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Module.Messaging.Storage.Entities;
using Attain.Storage.Contract;
using Attain.Storage.Entities;


namespace Attain.Module.Messaging.Storage.Entities
{
    public class MSGTeamsChatParticipant : SharedVersionableWithHistory<MSGTeamsChatParticipantHistory, int>
    {

        public int Id { get; set; }

        [ForeignKey("TeamsChat")]
        public int TeamsChatId { get; set; }

        public virtual MSGTeamsChat? TeamsChat { get; set; }

        /// <summary>
        /// This is nullable, so a participant can exist without a local account. The attribute
        /// pairs this column with the Account navigation below.
        /// </summary>
        [ForeignKey("Account")]
        public int? AccountId { get; set; }

        public virtual CORAccount? Account { get; set; }

        public bool External { get; set; }

        public string Data { get; set; } = String.Empty;

        /// <summary>
        /// This is declared nullable but starts as an empty string, so a new participant holds
        /// empty text rather than null. UserId and DisplayName do the same.
        /// </summary>
        public string? TenantId { get; set; } = String.Empty;

        public string? UserId { get; set; } = String.Empty;

        public string? DisplayName { get; set; } = String.Empty;

        public bool Deleted { get; set; }

        public virtual ICollection<MSGTeamsChatMessage>? Messages { get; set; }

        public override int GetRecordId() { return Id; }

        /// <summary>
        /// Copies each scalar property one-to-one. A scalar added to both this entity and its
        /// history type must also be added here, or snapshots will leave it at its default.
        /// </summary>
        protected override void OnCreateHistory(MSGTeamsChatParticipantHistory history)
        {
            history.Id = Id;
            history.TeamsChatId = TeamsChatId;
            history.AccountId = AccountId;
            history.External = External;
            history.Data = Data;
            history.TenantId = TenantId;
            history.UserId = UserId;
            history.DisplayName = DisplayName;
            history.Deleted = Deleted;
        }

    }
}
