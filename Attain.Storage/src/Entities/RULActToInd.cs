/*
 * Stores a link between a rule and a CORInd as a versioned record. OnCreateHistory copies Id,
 * RuleId and IndId into the RULActToIndHistory instance it is given.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class RULActToInd : VersionableWithHistory<RULActToIndHistory>
    {
        public override int Id { get; set; }

        [ForeignKey("Rule")]
        public int RuleId { get; set; }
        public virtual SYSRule Rule { get; set; }

        /// <summary>
        /// ForeignKey names the Ind navigation, pairing it with IndId.
        /// </summary>
        [ForeignKey("Ind")]
        public int IndId { get; set; }
        public virtual CORInd Ind { get; set; }

        override protected void OnCreateHistory(RULActToIndHistory history)
        {
            history.Id = Id;
            history.RuleId = RuleId;
            history.IndId = IndId;
        }
    }
}
