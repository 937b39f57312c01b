using System;
using Attain.Contract.Enums;

namespace Attain.Contract.Models;

public class HistoryModel
{
    /// <summary>
    /// Record id on History table
    /// </summary>
    public int HistoryId { get; set; }

    /// <summary>
    /// SQL Server timestamp
    /// </summary>
    public int Version { get; set; }

    public string FieldName { get; set; }

    /// <summary>
    /// Title is also the Name+DataType - NOT the ID -
    /// </summary>
    public string FieldTitle { get; set; }

    public string TableName { get; set; }

    public string OldValue { get; set; }

    public string NewValue { get; set; }

    /// <summary>
    /// An ID (-1 if not applicable).
    /// </summary>
    public string NewValueId { get; set; }

    public DateTime ChangedAt { get; set; }

    /// <summary>
    /// SSO Id
    /// </summary>
    public int ChangedBy { get; set; }

    public string NameChangedBy { get; set; }

    public DateTime ApprovedAt { get; set; }

    /// <summary>
    /// SSO Id (approved or rejected)
    /// </summary>
    public int ApprovedBy { get; set; }

    public string NameApprovedBy { get; set; }

    public bool RequiresApproval { get; set; }

    public ApproveStatus Approve { get; set; }

    public bool Created { get; set; }

    public bool Transferred { get; set; }

    public bool Deleted { get; set; }

    public string Category { get; set; }

    public bool Hidden { get; set; }
}
