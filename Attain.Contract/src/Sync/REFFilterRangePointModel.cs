/*
 * Has the same members as FilterRangePointModel under a REF type name and adds none.
 */
using Attain.Contract.Models;

namespace Attain.Contract.Sync
{
    public class REFFilterRangePointModel : FilterRangePointModel { }
}
