/*
 * Versioned record holding two Direction values and an integer degree, with no foreign keys.
 * OnCreateHistory copies all four stored fields into SECAchByAchHierarchyHistory.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SECAchByAchHierarchy : VersionableWithHistory<SECAchByAchHierarchyHistory>
    {
        public override int Id { get; set; }

        public Direction IndDirection { get; set; }
        public Direction AchDirection { get; set; }
        /// <summary>
        /// A plain int; nothing here limits its range.
        /// </summary>
        public int AchDegree { get; set; }

        override protected void OnCreateHistory(SECAchByAchHierarchyHistory history)
        {
            history.Id = Id;
            history.IndDirection = IndDirection;
            history.AchDirection = AchDirection;
            history.AchDegree = AchDegree;
        }

        /// <summary>
        /// Reports Id as the record key.
        /// </summary>
        public override int GetRecordId()
        {
            return Id;
        }
    }
}
