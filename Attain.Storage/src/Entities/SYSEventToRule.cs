/*
 * Versioned link between a SYSEvent and a SYSRule, with a Handled flag and an optional HandledAt
 * time. OnCreateHistory copies all five stored values into SYSEventToRuleHistory.
 */
using Attain.Storage.Contract;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class SYSEventToRule : VersionableWithHistory<SYSEventToRuleHistory>
    {
        public override int Id { get; set; }

        [ForeignKey("Rule")]
        public int RuleId { get; set; }
        public virtual SYSRule Rule { get; set; }

        [ForeignKey("Event")]
        public int EventId { get; set; }
        public virtual SYSEvent Event { get; set; }

        /// <summary>
        /// Handled and HandledAt are separate properties; no code here derives one from the other.
        /// </summary>
        public bool Handled { get; set; }
        public DateTime? HandledAt { get; set; }

        override protected void OnCreateHistory(SYSEventToRuleHistory history)
        {
            history.Id = Id;
            history.RuleId = RuleId;
            history.EventId = EventId;
            history.Handled = Handled;
            history.HandledAt = HandledAt;
        }
    }
}
