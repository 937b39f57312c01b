/*
 * An approval decision with a note and per-field entries. Each field records its history version
 * and current version, its name, the new value and its own ApproveStatus.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class ApprovalFieldModel
    {
        public int HistoryVersion { get; set; }
        public int Version { get; set; }
        public string Name { get; set; }
        public string NewValue { get; set; }
        public ApproveStatus ApproveStatus { get; set; }
    }
    public class ApprovalModel
    {
        public ApproveStatus Approve { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// No initializer, so Fields is null unless it is set.
        /// </summary>
        public ICollection<ApprovalFieldModel> Fields { get; set; }
    }
}
