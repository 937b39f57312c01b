/*
 * Has the same members as FilterRangeFavoriteModel under a REF type name and adds none.
 */
using Attain.Contract.Models;

namespace Attain.Contract.Sync
{
    public class REFFilterRangeFavoriteModel : FilterRangeFavoriteModel { }
}
