/*
 * Stores a link between a rule and an account as a versioned record. OnCreateHistory copies Id,
 * RuleId and AccId into the RULActToAccHistory snapshot it is given, which has one property per
 * stored field.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class RULActToAcc : VersionableWithHistory<RULActToAccHistory>
    {
        public override int Id { get; set; }

        /// <summary>
        /// ForeignKey names the Rule navigation, so EF pairs RuleId with it; the same pattern ties
        /// AccId to Acc below.
        /// </summary>
        [ForeignKey("Rule")]
        public int RuleId { get; set; }
        public virtual SYSRule Rule { get; set; }

        [ForeignKey("Acc")]
        public int AccId { get; set; }
        public virtual CORAccount Acc { get; set; }

        override protected void OnCreateHistory(RULActToAccHistory history)
        {
            history.Id = Id;
            history.RuleId = RuleId;
            history.AccId = AccId;
        }
    }
}
