/*
 * Stores one summary that stands in for a range of a session's messages, from FromMessageId to
 * ToMessageId with both ends included, together with the summary text and its estimated token
 * count. The two overrides connect it to its versioned base: GetRecordId reports the key, and
 * OnCreateHistory copies the current values into a GAIChatMessageSummaryHistory row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Module.AI.Storage
{
    /// <summary>
    /// Represents a summarized segment of older chat messages.
    /// </summary>
    public class GAIChatMessageSummary : SharedVersionableWithHistory<GAIChatMessageSummaryHistory, int>
    {
        /// <summary>
        /// Unique identifier for the summary.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Id of the parent chat session.
        /// </summary>
        public int SessionId { get; set; }

        /// <summary>
        /// The starting message ID (inclusive) that this summary covers.
        /// </summary>
        public int FromMessageId { get; set; }

        /// <summary>
        /// The ending message ID (inclusive) that this summary covers.
        /// </summary>
        public int ToMessageId { get; set; }

        /// <summary>
        /// The generated summary text.
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// Estimated token count of the summary text.
        /// </summary>
        public int TokenCount { get; set; }

        /// <summary>
        /// SessionId is the foreign key for this navigation. The navigation is nullable, so a
        /// summary can be loaded without its session, but SessionId is a plain int, so every
        /// summary row names a session.
        /// </summary>
        [ForeignKey("SessionId")]
        public virtual GAIChatSession? Session { get; set; }

        public override int GetRecordId()
        {
            return this.Id;
        }

        /// <summary>
        /// Copies every value field but leaves Id out, because the history row gets its own Id
        /// through SetRecordId. A summary of messages 10 through 25 is recorded with FromMessageId
        /// 10 and ToMessageId 25.
        /// </summary>
        protected override void OnCreateHistory(GAIChatMessageSummaryHistory history)
        {
            history.SessionId = this.SessionId;
            history.FromMessageId = this.FromMessageId;
            history.ToMessageId = this.ToMessageId;
            history.Summary = this.Summary;
            history.TokenCount = this.TokenCount;
        }
    }
}
