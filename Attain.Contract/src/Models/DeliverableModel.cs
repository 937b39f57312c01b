/*
 * Deliverable plus the AchId of the item it belongs to.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class DeliverableModel : DeliverableItemModel
    {
        public int AchId { get; set; }
    }
}
