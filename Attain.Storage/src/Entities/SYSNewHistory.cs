/*
 * Snapshot of SYSNew that keeps AccountId as a bare key. SetRecordId overwrites Id with the source
 * record's key.
 */
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SYSNewHistory : History
    {
        public int Id { get; set; }
        public int AccountId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool Receipt { get; set; }
        public string ReceiptDevice { get; set; }

        override public void SetRecordId(int id)
        {
            Id = id;
        }
    }
}
