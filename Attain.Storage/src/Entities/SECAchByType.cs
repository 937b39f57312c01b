/*
 * Versioned record that ties a REFType to a Direction and an integer degree. OnCreateHistory
 * copies all four stored values into SECAchByTypeHistory, but not the Type navigation.
 */
using Attain.Contract.Enums;
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class SECAchByType : VersionableWithHistory<SECAchByTypeHistory>
    {
        public override int Id { get; set; }

        /// <summary>
        /// ForeignKey names the Type navigation, pairing it with TypeId.
        /// </summary>
        [ForeignKey("Type")]
        public int TypeId { get; set; }
        public virtual REFType Type { get; set; }

        public Direction IndDirection { get; set; }
        public int IndDegree { get; set; }

        override protected void OnCreateHistory(SECAchByTypeHistory history)
        {
            history.Id = Id;
            history.TypeId = TypeId;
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
