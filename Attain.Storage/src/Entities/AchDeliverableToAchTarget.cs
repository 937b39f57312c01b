/*
 * Join entity for the many-to-many relationship between AchDeliverable and AchTarget, holding one
 * foreign key to each side. OnCreateLinkHistory records just the pair of ids in
 * AchDeliverableToAchTargetHistory, so each link's history shows which deliverable pointed at
 * which target.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Attain.Storage.Contract;

namespace Attain.Storage.Entities;

public class AchDeliverableToAchTarget : LinkWithHistory<AchDeliverableToAchTargetHistory>
{
    [ForeignKey(nameof(Deliverable))]
    public int DeliverableId { get; set; }

    [ForeignKey(nameof(Target))]
    public int TargetId { get; set; }

    public virtual AchDeliverable Deliverable { get; set; }
    public virtual AchTarget Target { get; set; }

    protected override void OnCreateLinkHistory(AchDeliverableToAchTargetHistory history)
    {
        history.DeliverableId = DeliverableId;
        history.TargetId = TargetId;
    }
}

public class AchDeliverableToAchTargetHistory : LinkHistory
{
    public int DeliverableId { get; set; }
    public int TargetId { get; set; }
}
