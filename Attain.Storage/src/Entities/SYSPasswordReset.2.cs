/*
 * Password-reset entity pairing an account with a Guid string and an expiry time, plus a history
 * class that records snapshots of those values.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SYSPasswordReset: VersionableWithHistory<SYSPasswordResetHistory>
    {
        public override int Id { get; set; }
        [ForeignKey(nameof(Account))]
        public int AccountId { get; set; }
        public virtual CORAccount? Account { get; set; }
        public string Guid { get; set; }
        public DateTime Expires { get; set; }

        public override int GetRecordId() => Id;

        protected override void OnCreateHistory(SYSPasswordResetHistory history)
        {
            // Id is not copied here; SetRecordId is the only member in this file that sets the
            // history's Id.
            history.AccountId = this.AccountId;
            history.Guid = this.Guid;
            history.Expires = this.Expires;
        }
    }

    public class SYSPasswordResetHistory : History
    {
        public int Id { get; set; }
        public int AccountId { get; set; }
        public string Guid { get; set; }
        public DateTime Expires { get; set; }

        public override void SetRecordId(int id)
        {
            Id = id;
        }
    }
}
