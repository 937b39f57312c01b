/*
 * Snapshot of SYSAlert that keeps AccountId and DeviceId as bare keys. SetRecordId overwrites Id.
 */
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SYSAlertHistory : History
    {
        public int Id { get; set; }
        public int AccountId { get; set; }
        public int DeviceId { get; set; }
        public int Count { get; set; }

        override public void SetRecordId(int id)
        {
            Id = id;
        }
    }
}
