/*
 * Snapshot of a RULActToExt row. The four properties mirror the entity's stored fields, and
 * SetRecordId overwrites Id with the source record's key.
 */
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class RULActToExtHistory : History
    {
        public int Id { get; set; }
        public int RuleId { get; set; }
        public string ExternalAddress { get; set; }
        public int ActionId { get; set; }

        override public void SetRecordId(int id)
        {
            Id = id;
        }
    }
}
