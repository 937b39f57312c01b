/*
 * Snapshot of SECAchByType that keeps TypeId as a bare key with no navigation. SetRecordId
 * overwrites Id.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SECAchByTypeHistory : History
    {
        public int Id { get; set; }
        public int TypeId { get; set; }
        public Direction IndDirection { get; set; }
        public int IndDegree { get; set; }

        override public void SetRecordId(int id)
        {
            Id = id;
        }
    }
}
