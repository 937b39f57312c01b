/*
 * A filter range role stored as an IdTitleModel, with no members of its own.
 */
using Attain.Contract.Models;

namespace Attain.Contract.Sync
{
    public class REFFilterRangeRoleModel : IdTitleModel { }
}
