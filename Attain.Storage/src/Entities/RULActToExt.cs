/*
 * Stores a link between a rule, an external address and an action as a versioned record.
 * OnCreateHistory copies every stored field into RULActToExtHistory, so a field added here needs a
 * matching property and copy line there.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class RULActToExt : VersionableWithHistory<RULActToExtHistory>
    {
        public override int Id { get; set; }

        [ForeignKey("Rule")]
        public int RuleId { get; set; }
        public virtual SYSRule Rule { get; set; }

        /// <summary>
        /// A plain string with no foreign key; it is copied to history unchanged.
        /// </summary>
        public string ExternalAddress { get; set; }

        [ForeignKey("Action")]
        public int ActionId { get; set; }
        public virtual REFAction Action { get; set; }

        override protected void OnCreateHistory(RULActToExtHistory history)
        {
            history.Id = Id;
            history.RuleId = RuleId;
            history.ExternalAddress = ExternalAddress;
            history.ActionId = ActionId;
        }
    }
}
