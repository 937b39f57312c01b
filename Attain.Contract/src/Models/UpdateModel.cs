/*
 * Update request for a TData item: required item, a list of changes and an optional AchId.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class UpdateModel<TData> where TData : class
    {
        public required TData Item { get; set; }
        public IList<UpdateChangeModel> Changes { get; set; }

        public int? AchId { get; set; }
    }
}
