/*
 * Result of an item import: success flag, error message, parsed rows (an empty list by default)
 * and whether status and supports columns were found.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class EtlAchResultModel
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public ICollection<EtlAchItemModel> Items { get; set; } = new List<EtlAchItemModel>();
        public bool HasStatusColumn { get; set; }
        public bool HasSupportsColumn { get; set; }
    }
}
