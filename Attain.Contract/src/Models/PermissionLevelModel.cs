/*
 * A permission level that adds nothing to the item it inherits.
 */
namespace Attain.Contract.Models
{
    public class PermissionLevelModel : PermissionLevelItemModel
    {
    }
}
