/*
 * Describes a target with a decimal Value, a REFType, a ConditionRef number and a Guid.
 * OnCreateHistory snapshots all of them, together with Id, into AchTargetHistory. Deliverables
 * reach targets through AchDeliverableToAchTarget rows.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities;

public class AchTarget : VersionableWithHistory<AchTargetHistory>
{
    public override int Id { get; set; }

    public string Title { get; set; }
    public decimal Value { get; set; }

    [ForeignKey(nameof(Type))]
    public int TypeId { get; set; }

    public virtual REFType Type { get; set; }
    /// <summary>
    /// A plain int without a foreign-key attribute, so nothing here constrains its value.
    /// </summary>
    public int ConditionRef { get; set; }
    public Guid UniqueId { get; set; }


    public override int GetRecordId()
    {
        return Id;
    }

    protected override void OnCreateHistory(AchTargetHistory history)
    {
        history.Id = Id;
        history.Title = Title;
        history.Value = Value;
        history.TypeId = TypeId;
        history.ConditionRef = ConditionRef;
        history.UniqueId = UniqueId;
    }
}

public class AchTargetHistory : History
{
    public int Id { get; set; }

    public string Title { get; set; }
    public decimal Value { get; set; }
    public int TypeId { get; set; }
    public int ConditionRef { get; set; }
    public Guid UniqueId { get; set; }


    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
