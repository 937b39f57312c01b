/*
 * Snapshot row for a GAIChatMessageSummary change. Its nullable value columns are filled by the
 * summary's OnCreateHistory, and SetRecordId stores the given id in Id.
 */
using System.ComponentModel.DataAnnotations;
using Attain.Storage.Contract;

namespace Attain.Module.AI.Storage
{
    /// <summary>
    /// Historical record type for <see cref="GAIChatMessageSummary"/>.
    /// </summary>
    public class GAIChatMessageSummaryHistory : SharedHistory<int>
    {
        public int Id { get; set; }
        public int? SessionId { get; set; }
        public int? FromMessageId { get; set; }
        public int? ToMessageId { get; set; }
        public string Summary { get; set; }
        public int? TokenCount { get; set; }

        public override void SetRecordId(int id)
        {
            this.Id = id;
        }
    }
}
