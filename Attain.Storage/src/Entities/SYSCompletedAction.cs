/*
 * Plain EF entity, neither versioned nor historied, that records a completed rule action. It holds
 * the action's data, output and completion time, plus an optional individual, account and
 * recipient.
 */
using Attain.Storage.Contract;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Attain.Storage.Entities
{
    public class SYSCompletedAction
    {
        public int Id { get; set; }

        [ForeignKey("Rule")]
        public int RuleId { get; set; }
        public virtual SYSRule Rule { get; set; }

        [ForeignKey("Action")]
        public int ActionId { get; set; }
        public virtual REFAction Action { get; set; }

        public string ActData { get; set; }
        public string Output { get; set; }
        public DateTime CompletedAt { get; set; }

        /// <summary>
        /// Nullable key, so the Ind relationship is optional; AccId below works the same way.
        /// </summary>
        [ForeignKey("Ind")]
        public int? IndId { get; set; }
        public virtual CORInd Ind { get; set; }

        [ForeignKey("Acc")]
        public int? AccId { get; set; }
        public virtual CORAccount Acc { get; set; }

        /// <summary>
        /// A nullable reference type, so a row may have no recipient.
        /// </summary>
        public string? Recipient { get; set; }
    }
}
