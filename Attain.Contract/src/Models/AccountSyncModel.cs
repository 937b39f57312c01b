/*
 * Bundles a sync filter, its filter options and reference data into one object.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models
{
    public class AccountSyncModel
    {
        public SyncFilterModel SyncFilter { get; set; }
        public FilterOptionsModel FilterOptions { get; set; }
        public ReferenceDataModel ReferenceData { get; set; }
    }
}
