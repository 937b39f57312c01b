/*
 * Titled group of core-item link types; LinkTypes starts as an empty list, so callers can add to
 * it without a null check.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class CoreItemLinkGroupModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public ICollection<CoreItemLinkTypeModel> LinkTypes { get; set; } = new List<CoreItemLinkTypeModel>();
    }
}
