/*
 * Snapshot of SYSEventToRule that keeps RuleId and EventId as bare keys. SetRecordId overwrites Id
 * with the source record's key.
 */
using Attain.Storage.Contract;
using System;

namespace Attain.Storage.Entities
{
    public class SYSEventToRuleHistory : History
    {
        public int Id { get; set; }
        public int RuleId { get; set; }
        public int EventId { get; set; }
        public bool Handled { get; set; }
        public DateTime? HandledAt { get; set; }

        override public void SetRecordId(int id)
        {
            Id = id;
        }
    }
}
