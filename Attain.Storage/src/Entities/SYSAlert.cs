/*
 * Versioned record holding a Count for an account and a device. OnCreateHistory copies Id,
 * AccountId, DeviceId and Count into SYSAlertHistory, and GetRecordId exposes Id.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class SYSAlert : VersionableWithHistory<SYSAlertHistory>
    {
        public override int Id { get; set; }
        [ForeignKey("Account")]
        public int AccountId { get; set; }
        public virtual CORAccount Account { get; set; }

        [ForeignKey("Device")]
        public int DeviceId { get; set; }
        public virtual SYSDevice Device { get; set; }

        /// <summary>
        /// A plain int; nothing in this class sets its bounds or changes it.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Reports Id as the record key.
        /// </summary>
        public override int GetRecordId()
        {
            return Id;
        }

        override protected void OnCreateHistory(SYSAlertHistory history)
        {
            history.Id = Id;
            history.AccountId = AccountId;
            history.DeviceId = DeviceId;
            history.Count = Count;
        }
    }
}
