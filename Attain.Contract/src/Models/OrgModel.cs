/*
 * An organization model that adds nothing to the organization item it inherits.
 */
namespace Attain.Contract.Models
{
    public class OrgModel : OrgItemModel
    {
    }
}
