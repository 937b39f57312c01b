/*
 * Builds and updates deliverables and their targets on a caller-supplied AttainDbContext without
 * saving it. CreateDeliverableItem queues a new deliverable linked to its parent achievement,
 * UpdateDeliverableItem edits a stored one and reconciles its targets, and the caller's
 * SaveChanges then writes everything in one go. Targets are touched only when the account has the
 * ITargets feature; otherwise only the deliverable row is written. GetDefault and
 * CreateDescriptionFromDeliverables share one rule: the first deliverable in a list has no
 * conjunction, and every later one is joined to the one before it by its own.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Entities;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;

namespace Attain.Core.Utility
{
    [ServiceExport(typeof(IDeliverablesUtilityService), typeof(IUtilityService))]
    public class DeliverablesUtilityService : UtilityService, IDeliverablesUtilityService
    {
        public DeliverablesUtilityService(CoreDependencies coreDependencies)
            : base(coreDependencies)
        {
        }

        /// <summary>
        /// With first=true the conjunction is None, since the first deliverable has nothing to join
        /// to; every other default gets AND. CreatedAt is in UTC.
        /// </summary>
        public DeliverableModel GetDefault(bool first = false)
        {
            var deliverable = new DeliverableModel
            {
                CreatedAt = DateTime.UtcNow,
                Description = "",
                Conjunction = first ? Attain.Contract.Enums.ConjunctionType.None : Attain.Contract.Enums.ConjunctionType.AND,
            };
            return deliverable;
        }
        /// <summary>
        /// Only adds tracked entities to db and saves nothing, so the caller must call SaveChanges
        /// for the rows to exist and for deliverable.Id to be filled in. It always returns true.
        /// When parentAchId is null, AchId falls back to 0, and EF Core takes the key from the
        /// tracked parentAch navigation when it is saved.
        /// </summary>
        public bool CreateDeliverableItem(CORAch parentAch, int? parentAchId, DeliverableItemModel deliverable, AttainDbContext db)
        {
            // A non-empty UniqueId from the model is kept so this deliverable can be matched again
            // later; Guid.Empty gets a fresh Guid. CreatedBy is the current account.
            var en = new AchDeliverable
            {
                Description = deliverable.Description?.Trim(),
                Conjunction = deliverable.Conjunction,
                Order = deliverable.Order,
                UniqueId = deliverable.UniqueId != Guid.Empty ? deliverable.UniqueId : Guid.NewGuid(),
                CreatedBy = AccountContext.Current.Id
            };
            db.Set<AchDeliverable>().Add(en);

            db.Set<CORAchToAchDeliverable>().Add(new CORAchToAchDeliverable
            {
                AchId = parentAchId ?? 0,
                Ach = parentAch,
                Deliverable = en
            });
            // Without the ITargets feature, deliverable.Targets is ignored entirely.
            if (AccountContext.Service.HasFeature(FeaturesEnum.ITargets))
            {
                foreach (var item in deliverable.Targets)
                {
                    // Each target here is always new, with no lookup by Id or UniqueId. Condition
                    // and ItemType are dereferenced, so both must be set on every target.
                    var target = new AchTarget
                    {
                        Title = item.Label,
                        Value = item.GetDecimalValue(),
                        ConditionRef = item.Condition.Id,
                        UniqueId = item.UniqueId != Guid.Empty ? item.UniqueId : Guid.NewGuid(),
                        TypeId = item.ItemType.Id
                    };
                    db.Set<AchTarget>().Add(target);
                    // The link refers to the entities rather than to ids, so EF Core fills in both
                    // keys on save.
                    db.Set<AchDeliverableToAchTarget>().Add(new AchDeliverableToAchTarget
                    {
                        Deliverable = en,
                        Target = target
                    });
                }
            }
            // The store gives the key only on the caller's save, so it is read back then.
            db.SavedChanges += (_, _) => deliverable.Id = en.Id;
            return true;
        }
        /// <summary>
        /// Returns 1 when a deliverable with deliverable.Id is found and marked for update, and 0
        /// when none is found, in which case nothing at all is changed. As with creation, every
        /// change is only staged on db.
        /// </summary>
        public int UpdateDeliverableItem(DeliverableItemModel deliverable, AttainDbContext db)
        {
            var res = 0;
            var en = db.Set<AchDeliverable>().SingleOrDefault(l => l.Id == deliverable.Id);
            if (en != null)
            {
                en.Description = deliverable.Description?.Trim();
                en.Conjunction = deliverable.Conjunction;
                en.Order = deliverable.Order;

                if (AccountContext.Service.HasFeature(FeaturesEnum.ITargets))
                {
                    // Loads the current links together with their targets, so the stored UniqueId
                    // of each target can be compared with the incoming ones.
                    var existingTargets = db.Set<AchDeliverableToAchTarget>()
                        .Where(x => x.DeliverableId == deliverable.Id)
                        .Include(x => x.Target)
                        .ToList();

                    var targetsToRemove = new List<int>();
                    foreach (var t in existingTargets)
                    {
                        // A stored target survives if any incoming target has its Id or, when the
                        // incoming UniqueId is not empty, its UniqueId. For example, stored target
                        // 7 with UniqueId U is kept when the model holds a target with Id 7, or
                        // with Id 0 and UniqueId U.
                        if (!deliverable.Targets.Any(x => x.Id == t.TargetId || (x.UniqueId != Guid.Empty && x.UniqueId == t.Target.UniqueId)))
                        {
                            targetsToRemove.Add(t.TargetId);
                        }
                    }
                    // Both the link rows and the targets themselves are removed; an empty list
                    // matches nothing.
                    db.Set<AchDeliverableToAchTarget>().RemoveMany(x => targetsToRemove.Contains(x.TargetId));
                    db.Set<AchTarget>().RemoveMany(x => targetsToRemove.Contains(x.Id));

                    // Each incoming target is looked up first by Id (only when it is positive),
                    // then by UniqueId. An unmatched target is created and linked; a matched one
                    // has its fields overwritten, but its UniqueId is left unchanged.
                    foreach (var target in deliverable.Targets)
                    {
                        AchTarget achTarget = null;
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
                                Deliverable = en,
                                Target = achTarget
                            });
                        }
                        else
                        {
                            // A matched target keeps its existing link, and no new link row is
                            // added for it.
                            achTarget.Title = target.Label;
                            achTarget.Value = target.GetDecimalValue();
                            achTarget.ConditionRef = target.Condition.Id;
                            achTarget.TypeId = target.ItemType.Id;
                            db.Set<AchTarget>().Update(achTarget);
                        }
                    }
                }
                // Update marks every property of the deliverable as modified.
                db.Set<AchDeliverable>().Update(en);
                res++;
            }

            return res;

        }
        /// <summary>
        /// Returns null for a null or empty list. Otherwise it writes the first description, then
        /// for each later item a space, its conjunction in upper case, a space and its description.
        /// For example, "A" followed by (AND, "B") gives "A AND B". The first item's conjunction is
        /// never read.
        /// </summary>
        public string? CreateDescriptionFromDeliverables(IList<DeliverableItemModel> deliverables)
        {
            if (deliverables == null || deliverables.Count == 0)
                return null;
            var descContentBld = new System.Text.StringBuilder();
            descContentBld.Append(deliverables[0].Description?.Trim());
            for (int i = 1; i < deliverables.Count; i++)
            {
                descContentBld.Append($" {deliverables[i].Conjunction.ToString().ToUpper()} {deliverables[i].Description?.Trim()}");
            }
            return descContentBld.ToString();
        }
    }
}
