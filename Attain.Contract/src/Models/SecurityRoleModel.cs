/*
 * A security role that adds nothing to the item it inherits.
 */
namespace Attain.Contract.Models
{
    public class SecurityRoleModel : SecurityRoleItemModel
    {
    }
}
