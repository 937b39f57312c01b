/*
 * Stores a link between a rule and a REFWho as a versioned record. OnCreateHistory copies Id,
 * RuleId and WhoId into RULEvtToWhoHistory, and GetRecordId exposes Id as the record key.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class RULEvtToWho : VersionableWithHistory<RULEvtToWhoHistory>
    {
        public override int Id { get; set; }

        [ForeignKey("Rule")]
        public int RuleId { get; set; }
        public virtual SYSRule Rule { get; set; }

        [ForeignKey("Who")]
        public int WhoId { get; set; }
        public virtual REFWho Who { get; set; }

        /// <summary>
        /// Reports Id as the record key, the same value OnCreateHistory writes into the snapshot.
        /// </summary>
        public override int GetRecordId()
        {
            return Id;
        }

        override protected void OnCreateHistory(RULEvtToWhoHistory history)
        {
            history.Id = Id;
            history.RuleId = RuleId;
            history.WhoId = WhoId;
        }
    }
}
