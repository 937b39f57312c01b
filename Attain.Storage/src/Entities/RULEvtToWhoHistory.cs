/*
 * Snapshot of a RULEvtToWho row. SetRecordId overwrites Id with the source record's key.
 */
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class RULEvtToWhoHistory : History
    {
        public int Id { get; set; }
        public int RuleId { get; set; }
        public int WhoId { get; set; }

        override public void SetRecordId(int id)
        {
            Id = id;
        }
    }
}
