/*
 * Describes an ordered deliverable carrying a ConjunctionType and a Guid, tied to targets through
 * AchDeliverableToAchTarget rows, with a history snapshot of its own columns. OnCreateHistory
 * copies Id, Description, Conjunction, Order and UniqueId. TargetLinks is not part of the
 * snapshot, because the link entity keeps its own history.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;
using Attain.Contract.Enums;

namespace Attain.Storage.Entities;

public class AchDeliverable : VersionableWithHistory<AchDeliverableHistory>
{
    public override int Id { get; set; }

    public string Description { get; set; }
    public ConjunctionType Conjunction { get; set; }
    public int Order { get; set; }
    public Guid UniqueId { get; set; }


    public virtual ICollection<AchDeliverableToAchTarget> TargetLinks { get; set; }

    public override int GetRecordId()
    {
        return Id;
    }

    /// <summary>
    /// Navigation collections are never copied, only scalar columns.
    /// </summary>
    protected override void OnCreateHistory(AchDeliverableHistory history)
    {
        history.Id = Id;
        history.Description = Description;
        history.Conjunction = Conjunction;
        history.Order = Order;
        history.UniqueId = UniqueId;
    }
}

public class AchDeliverableHistory : History
{
    public int Id { get; set; }

    public string Description { get; set; }
    public ConjunctionType Conjunction { get; set; }
    public int Order { get; set; }
    public Guid UniqueId { get; set; }


    public override void SetRecordId(int id)
    {
        Id = id;
    }
}
