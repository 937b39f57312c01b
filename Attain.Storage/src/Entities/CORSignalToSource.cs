using Attain.Storage.Contract;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    /// <summary>
    /// Universal "pin" between a signal (CORSignal) and a source entity. The pin
    /// and the Stand-up notification share the same lifecycle — when the signal
    /// is dismissed or its target is cleared, the pin should be removed too.
    ///
    /// Reversible: operator can unpin (deletes the link).
    /// </summary>
    public class CORSignalToSource : LinkWithHistory<CORSignalToSourceHistory>
    {
        [ForeignKey("Signal")]
        public int SignalId { get; set; }
        public int SourceId { get; set; }
        public virtual CORSignal Signal { get; set; }

        protected override void OnCreateLinkHistory(CORSignalToSourceHistory history)
        {
            history.SignalId = SignalId;
            history.SourceId = SourceId;
        }
    }
    public class CORSignalToSourceHistory : LinkHistory
    {
        public int SignalId { get; set; }
        public int SourceId { get; set; }
    }
}
