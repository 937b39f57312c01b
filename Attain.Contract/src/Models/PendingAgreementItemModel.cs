/*
 * Describes one field change awaiting agreement: the field's names, old and new values, who
 * changed it and when, the last approval's time and approver, a created flag, a category and the
 * approval status.
 */
using Attain.Contract.Enums;
using System.Diagnostics;

namespace Attain.Contract.Models

{

    /// <summary>
    /// The debugger shows the name in brackets and the new value, both unquoted, then the status;
    /// for example, [Title] Q3 plan followed by the status name.
    /// </summary>
    [DebuggerDisplay("[{Name,nq}] {NewValue,nq} {ApproveStatus}")]
    public class PendingAgreementItemModel
    {
        public int HistoryVersion { get; set; }
        public int Version { get; set; }
        public string Name { get; set; } = null!;
        public string FieldName { get; set; } = null!;
        public string? OldValue { get; set; }
        public string? NewValue { get; set; }
        public string? NameChangedBy { get; set; }
        public DateTime ChangedAt { get; set; }
        public DateTime LastApprovedAt { get; set; }
        public int LastApprovedBy { get; set; }
        public string? NameLastApprovedBy { get; set; }
        public bool Created { get; set; }
        public string? Category { get; set; }
        public ApproveStatus ApproveStatus { get; set; }
    }

}
