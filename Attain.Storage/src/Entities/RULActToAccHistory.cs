/*
 * Snapshot of a RULActToAcc row. SetRecordId overwrites Id with the source record's key, the same
 * value OnCreateHistory copies.
 */
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class RULActToAccHistory : History
    {
        public int Id { get; set; }
        public int RuleId { get; set; }
        public int AccId { get; set; }

        override public void SetRecordId(int id)
        {
            Id = id;
        }
    }
}
