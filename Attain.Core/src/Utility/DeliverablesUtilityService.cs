/*
 * Creates and updates deliverables and their targets by staging entity changes on an
 * AttainDbContext passed in by the caller, who owns the save. A new deliverable is linked to its
 * parent achievement, and its Id reaches the model only after that save. An update reconciles the
 * stored targets with the model's list: it removes the ones that are gone, overwrites the matched
 * ones and adds the rest. Target handling depends on the DeliverableTargetsEnabled feature.
 * GetDefault and CreateDescriptionFromDeliverables both rely on the first deliverable of a list
 * carrying no conjunction.
 */
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Aspects;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Attain.Core.Utility;

[ServiceExport(typeof(IDeliverablesUtilityService), typeof(IUtilityService))]
public class DeliverablesUtilityService(CoreDependencies coreDependencies) : UtilityService(coreDependencies), IDeliverablesUtilityService
{
    /// <summary>
    /// The first deliverable gets ConjunctionType.None, and any later one defaults to And.
    /// CreatedAt is taken in UTC.
    /// </summary>
    public DeliverableModel GetDefault(bool first = false)
    {
        return new DeliverableModel
        {
            CreatedAt = DateTime.UtcNow,
            Description = "",
            Conjunction = first ? ConjunctionType.None : ConjunctionType.And
        };
    }

    /// <summary>
    /// Nothing is saved here. The entities are only added to db, and the method returns true in
    /// every case. If parentAchId is null, AchId is 0 and EF Core takes the key from the tracked
    /// parentAch when the caller saves.
    /// </summary>
    public bool CreateDeliverableItem(CORAch parentAch, int? parentAchId, DeliverableItemModel deliverable, AttainDbContext db)
    {
        // An incoming Guid.Empty UniqueId is replaced with a new Guid, while any other value is
        // kept. The creator is the current account.
        var deliverableEntity = new AchDeliverable
        {
            Description = deliverable.Description?.Trim(),
            Conjunction = deliverable.Conjunction,
            Order = deliverable.Order,
            UniqueId = deliverable.UniqueId != Guid.Empty ? deliverable.UniqueId : Guid.NewGuid(),
            CreatedBy = AccountContext.Current.Id
        };

        db.Set<AchDeliverable>().Add(deliverableEntity);
        db.Set<CORAchToAchDeliverable>().Add(new CORAchToAchDeliverable
        {
            AchId = parentAchId ?? 0,
            Ach = parentAch,
            Deliverable = deliverableEntity
        });

        // When the feature is off, the model's Targets are not read at all.
        if (AccountContext.Service.HasFeature((int)FeatureType.DeliverableTargetsEnabled))
        {
            foreach (var target in deliverable.Targets)
            {
                // Every target is inserted as new. Its Condition and ItemType must be set, since
                // their Id is read.
                var achTarget = new AchTarget()
                {
                    Title = target.Label,
                    Value = target.GetDecimalValue(),
                    ConditionRef = target.Condition.Id,
                    UniqueId = target.UniqueId != Guid.Empty ? target.UniqueId : Guid.NewGuid(),
                    TypeId = target.ItemType.Id
                };

                db.Set<AchTarget>().Add(achTarget);
                // The link is built from entity references, so its keys are set by EF Core during
                // the caller's save.
                db.Set<AchDeliverableToAchTarget>().Add(new AchDeliverableToAchTarget
                {
                    Deliverable = deliverableEntity,
                    Target = achTarget
                });
            }
        }

        // The store gives the key only on the caller's save, so it is read back then.
        db.SavedChanges += (_, _) => deliverable.Id = deliverableEntity.Id;

        return true;
    }

    /// <summary>
    /// Returns 1 if the deliverable with deliverable.Id exists and is staged for update, and 0
    /// otherwise; in that case neither the deliverable nor any target is touched.
    /// </summary>
    public int UpdateDeliverableItem(DeliverableItemModel deliverable, AttainDbContext db)
    {
        var count = 0;

        var deliverableEntity = db.Set<AchDeliverable>().SingleOrDefault(l => l.Id == deliverable.Id);

        if (deliverableEntity is not null)
        {
            deliverableEntity.Description = deliverable.Description?.Trim();
            deliverableEntity.Conjunction = deliverable.Conjunction;
            deliverableEntity.Order = deliverable.Order;

            if (AccountContext.Service.HasFeature((int)FeatureType.DeliverableTargetsEnabled))
            {
                // The target is included because the match below also compares the stored target's
                // UniqueId.
                var existingTargets = db.Set<AchDeliverableToAchTarget>()
                    .Where(x => x.DeliverableId == deliverable.Id)
                    .Include(x => x.Target)
                    .ToList();

                var targetsToRemove = new List<int>();
                foreach (var ct in existingTargets)
                {
                    // A stored target counts as still present if an incoming target shares its Id,
                    // or shares its UniqueId when that UniqueId is non-empty. For example, an
                    // incoming target with Id 0 and UniqueId U keeps the stored target whose
                    // UniqueId is U.
                    var stillExists = deliverable.Targets.Any(x => x.Id == ct.TargetId || 
                        (x.UniqueId != Guid.Empty && x.UniqueId == ct.Target.UniqueId));

                    if (!stillExists)
                    {
                        targetsToRemove.Add(ct.TargetId);
                    }
                }

                // The links to dropped targets and the targets themselves are both removed; with
                // nothing to remove, neither call matches a row.
                db.Set<AchDeliverableToAchTarget>().RemoveMany(x => targetsToRemove.Contains(x.TargetId));
                db.Set<AchTarget>().RemoveMany(x => targetsToRemove.Contains(x.Id));

                // The lookup order is Id when it is greater than 0, then UniqueId when it is
                // non-empty. A target found neither way is created with a new link, and a found
                // one is updated in place.
                foreach (var target in deliverable.Targets)
                {
                    AchTarget? achTarget = null;

                    if (target.Id > 0)
                    {
                        achTarget = db.Set<AchTarget>().SingleOrDefault(x => x.Id == target.Id);
                    }

                    if (achTarget == null && target.UniqueId != Guid.Empty)
                    {
                        achTarget = db.Set<AchTarget>().SingleOrDefault(x => x.UniqueId == target.UniqueId);
                    }

                    if (achTarget == null)
                    {
                        // A new target keeps the client's UniqueId when one was sent, so a later
                        // update can find it again by that value.
                        achTarget = new AchTarget
                        {
                            Title = target.Label,
                            Value = target.GetDecimalValue(),
                            ConditionRef = target.Condition.Id,
                            TypeId = target.ItemType.Id,
                            UniqueId = target.UniqueId != Guid.Empty ? target.UniqueId : Guid.NewGuid()
                        };

                        db.Set<AchTarget>().Add(achTarget);
                        db.Set<AchDeliverableToAchTarget>().Add(new AchDeliverableToAchTarget
                        {
                            Deliverable = deliverableEntity,
                            Target = achTarget
                        });
                    }
                    else
                    {
                        // The UniqueId of an existing target is never overwritten, and no extra
                        // link row is added for it.
                        achTarget.Title = target.Label;
                        achTarget.Value = target.GetDecimalValue();
                        achTarget.ConditionRef = target.Condition.Id;
                        achTarget.TypeId = target.ItemType.Id;

                        db.Set<AchTarget>().Update(achTarget);
                    }
                }
            }

            // The deliverable is marked modified whether or not its targets changed.
            db.Set<AchDeliverable>().Update(deliverableEntity);
            count++;
        }

        return count;
    }

    /// <summary>
    /// Null or empty input gives null. For example, "A", then (And, "B") becomes "A AND B", because
    /// each later conjunction is upper-cased and set between spaces. A null description adds
    /// nothing after its conjunction.
    /// </summary>
    public string? CreateDescriptionFromDeliverables(IList<DeliverableItemModel> deliverables)
    {
        if (deliverables == null || deliverables.Count == 0)
            return null;

        var parts = new System.Text.StringBuilder();

        // The first one has no conjunction, which is why we start with the first description
        parts.Append(deliverables[0].Description?.Trim());

        for (var i = 1; i < deliverables.Count; i++)
        {
            parts.Append($" {deliverables[i].Conjunction.ToString().ToUpper()} {deliverables[i].Description?.Trim()}");
        }

        return parts.ToString();
    }
}
