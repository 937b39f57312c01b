/*
 * Versioned record holding one Direction and an integer degree, with no foreign keys.
 * OnCreateHistory copies all three stored fields into SECAchByIndHierarchyHistory.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SECAchByIndHierarchy : VersionableWithHistory<SECAchByIndHierarchyHistory>
    {
        public override int Id { get; set; }

        public Direction IndDirection { get; set; }
        public int IndDegree { get; set; }

        override protected void OnCreateHistory(SECAchByIndHierarchyHistory history)
        {
            history.Id = Id;
            history.IndDirection = IndDirection;
            history.IndDegree = IndDegree;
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
