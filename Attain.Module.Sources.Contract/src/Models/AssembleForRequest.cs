/*
 * Options for an assemble call: optional source and change-date filters, a token budget and a
 * records switch.
 */
namespace Attain.Module.Sources.Contract.Models
{
    public class AssembleForRequest
    {
        public ICollection<int>? SourceIds { get; set; }
        public DateTime? ChangedSince { get; set; }
        /// <summary>
        /// Starts at 100000 and records start included unless the caller changes them.
        /// </summary>
        public int TokenBudget { get; set; } = 100000;
        public bool IncludeRecords { get; set; } = true;
    }
}
