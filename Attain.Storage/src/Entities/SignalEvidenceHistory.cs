/*
 * Snapshot of SignalEvidence. RefTable and Reason default to empty strings as in the entity, and
 * SetRecordId overwrites Id with the source record's key.
 */
using Attain.Storage.Contract;

namespace Attain.Storage.Entities
{
    public class SignalEvidenceHistory : History
    {
        public int Id { get; set; }
        public int SignalId { get; set; }
        public int TypeId { get; set; }
        public string RefTable { get; set; } = string.Empty;
        public int RefId { get; set; }
        public string Reason { get; set; } = string.Empty;

        override public void SetRecordId(int id)
        {
            Id = id;
        }
    }
}
