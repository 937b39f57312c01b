/*
 * Versioned evidence record for a CORSignal, holding an evidence type, a loose reference made of
 * RefTable and RefId, and a Reason. OnCreateHistory copies all six stored values into
 * SignalEvidenceHistory.
 */
using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class SignalEvidence : VersionableWithHistory<SignalEvidenceHistory>
    {
        public override int Id { get; set; }

        [ForeignKey("Signal")]
        public int SignalId { get; set; }

        [ForeignKey("Type")]
        public int TypeId { get; set; } //ref

        /// <summary>
        /// RefId has no foreign key and RefTable only names the table it points into, so EF
        /// enforces nothing about this pair.
        /// </summary>
        public int RefId { get; set; }
        /// <summary>
        /// Defaults to an empty string rather than null, as Reason below does.
        /// </summary>
        public string RefTable { get; set; } = string.Empty;
        public string Reason { get; set; } = string.Empty;

        public virtual CORSignal Signal { get; set; }
        public virtual REFEvidenceType Type { get; set; }

        override protected void OnCreateHistory(SignalEvidenceHistory history)
        {
            history.Id = Id;
            history.SignalId = SignalId;
            history.TypeId = TypeId;
            history.RefTable = RefTable;
            history.RefId = RefId;
            history.Reason = Reason;
        }
    }
}
