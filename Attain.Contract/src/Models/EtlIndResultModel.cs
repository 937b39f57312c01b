/*
 * Result of an individual import: success flag, error message and parsed items, which start as an
 * empty list.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class EtlIndResultModel
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public ICollection<EtlIndItemModel> Items { get; set; } = new List<EtlIndItemModel>();
    }
}
