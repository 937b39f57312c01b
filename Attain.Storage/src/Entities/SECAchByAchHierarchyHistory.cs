/*
 * Snapshot of SECAchByAchHierarchy with the same Direction and degree properties. SetRecordId,
 * which overwrites Id, is its only member with behavior.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SECAchByAchHierarchyHistory : History
    {
        public int Id { get; set; }
        public Direction IndDirection { get; set; }
        public Direction AchDirection { get; set; }
        public int AchDegree { get; set; }

        override public void SetRecordId(int id)
        {
            Id = id;
        }
    }
}
