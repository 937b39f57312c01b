/*
 * An inheritance role that adds nothing to the item it inherits.
 */
namespace Attain.Contract.Models
{
    public class SecurityInheritanceRoleModel : SecurityInheritanceRoleItemModel
    {
    }
}
