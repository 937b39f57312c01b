/*
 * Maps a stored achievement deliverable to its list-item model and can also convert its linked
 * targets. Without the flag, Targets is an empty list rather than null.
 */
using System.Collections.Generic;
using System.Linq;
using Attain.Contract.Models;
using Attain.Storage.Entities;

namespace Attain.Storage.Entities
{
    public static class AchDeliverableExtensions
    {
        /// <summary>
        /// Targets are filled only when withTargets is true and TargetLinks is non-null. Each
        /// link's Target is then passed to the target mapper.
        /// </summary>
        public static DeliverableItemModel ToItemModel(this AchDeliverable del, bool withTargets = false)
            => new DeliverableItemModel {
                Id = del.Id,
                Description = del.Description,
                Conjunction = del.Conjunction,
                Order = del.Order,
                UniqueId = del.UniqueId,
                CreatedAt = del.CreatedAt,
                Targets = withTargets && del.TargetLinks != null
                    ? del.TargetLinks.Select(x => x.Target.ToItemModel()).ToList()
                    : new List<TargetItemModel>()
            };
    }
}
