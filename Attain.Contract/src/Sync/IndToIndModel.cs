/*
 * Has the same fields as IndToIndItemModel under its own type name and adds no members.
 */
namespace Attain.Contract.Sync
{
    public class IndToIndModel : IndToIndItemModel { }
}
