/*
 * Extends FilterFavoriteModel with Count and an action view name and serialized data, the same
 * extra fields REFFavoriteModel carries.
 */
using Attain.Contract.Models;

namespace Attain.Contract.Sync
{
    public class REFFilterFavoriteModel : FilterFavoriteModel
    {
        //Additional info
        public int Count { get; set; }

        public string ActionViewName { get; set; }
        public string ActionViewSerializedData { get; set; }
    }
}
