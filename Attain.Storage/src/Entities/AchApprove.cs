/*
 * Records an approval status for one named field value of an Ach, pinned to a specific Ach history
 * version, and keeps history of that record. OnCreateHistory copies the fields into
 * AchApproveHistory, where the version number lands in a property called AchHistoryId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;
using Attain.Contract.Enums;

namespace Attain.Storage.Entities;

public class AchApprove : VersionableWithHistory<AchApproveHistory>
{
    public override int Id { get; set; }

    [ForeignKey(nameof(Ach))]
    public int AchId { get; set; }

    /// <summary>
    /// Identifies which history version of the Ach this approval refers to. Its value is stored in
    /// the history as AchHistoryId, so queries against history must use that name.
    /// </summary>
    public int AchHistoryVersion { get; set; }

    public string FieldName { get; set; }

    public string FieldValue { get; set; }

    public ApproveStatus ApproveStatus { get; set; }

    public virtual CORAch Ach { get; set; }

    public override int GetRecordId()
    {
        return Id;
    }


    /// <summary>
    /// Id is not copied here; it reaches the history through SetRecordId.
    /// </summary>
    protected override void OnCreateHistory(AchApproveHistory history)
    {
        history.AchId = AchId;
        history.AchHistoryId = AchHistoryVersion;
        history.FieldName = FieldName;
        history.FieldValue = FieldValue;
        history.ApproveStatus = ApproveStatus;
    }
}

public class AchApproveHistory : History
{
    public int Id { get; set; }

    public int AchId { get; set; }
    public int AchHistoryId { get; set; }

    public string FieldName { get; set; }
    public string FieldValue { get; set; }
    public ApproveStatus ApproveStatus { get; set; }

    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
