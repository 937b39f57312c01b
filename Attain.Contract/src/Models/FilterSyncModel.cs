using System;
using System.Collections.Generic;

namespace Attain.Contract.Models
{
    public class FilterSyncModel : FilterModel
    {
        /// <summary>
        /// Achievement updated dates associated with the Id as the last timestamp any achievement items were updated.
        /// 
        /// Note: This is ONLY available when an achievement is NOT being used as the root of a family tree relationship, otherwise will be null
        /// </summary>
        public Dictionary<int, DateTime> Achievements { get; set; }

        /// <summary>
        /// Individual updated dates associated with the Id as the last timestamp any achievement items were updated.
        /// 
        /// Note: This is ONLY available when an achievement is being used as the root of a family tree relationship, otherwise will be null
        /// </summary>
        public Dictionary<int, DateTime> Individuals { get; set; }
    }
}
