/*
 * Notification entity with versioned history. SYSNotify holds the notification's reference, data,
 * time, hidden flag and optional CORAch link. OnCreateHistory fills a SYSNotifyHistory with those
 * scalar values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Contract.Enums;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SYSNotify : VersionableWithHistory<SYSNotifyHistory>
    {
        public override int Id { get; set; }

        public string? InternalRef { get; set; }
        public string? Data { get; set; }
        public DateTime OccuredAt { get; set; }
        public bool Hidden { get; set; }

        /// <summary>
        /// AchId is nullable, so a notification may have no CORAch link.
        /// </summary>
        [ForeignKey(nameof(Ach))]
        public int? AchId { get; set; }

        public virtual CORAch? Ach { get; set; }
        public virtual ICollection<CORAccountToNotification>? AccountToNotification { get; set; }

        public override int GetRecordId() => Id;

        protected override void OnCreateHistory(SYSNotifyHistory history)
        {
            // Id is copied here as well as through SetRecordId, and OccuredAt lands in the
            // differently spelled OccurredAt. The AccountToNotification collection and the Ach
            // navigation are not part of the snapshot.
            history.Id = this.Id;
            history.InternalRef = this.InternalRef;
            history.Data = this.Data;
            history.OccurredAt = this.OccuredAt;
            history.AchId = this.AchId;
            history.Hidden = this.Hidden;
        }
    }

    public class SYSNotifyHistory : History
    {
        public int Id { get; set; }
        public string? InternalRef { get; set; }
        public string? Data { get; set; }
        public DateTime OccurredAt { get; set; }
        public bool Hidden { get; set; }

        public int? AchId { get; set; }

        public override void SetRecordId(int id)
        {
            this.Id = id;
        }
    }
}
