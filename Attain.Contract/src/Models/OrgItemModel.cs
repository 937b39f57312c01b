/*
 * An organization item that adds nothing to the core item it inherits.
 */
namespace Attain.Contract.Models
{
    public class OrgItemModel : CoreItemModel
    {
    }
}
